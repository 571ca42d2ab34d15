/*
 * Offers Print overloads that take a message string and up to five objects or an object array.
 * Every overload has an empty body, so each call compiles and returns without producing output.
 */
namespace Utilities
{
    public class DebugOutput
    {
        public static void Print(string s)
        {
        }
        
        public static void Print(string s, object o1)
        {
        }
        
        public static void Print(string s, object o1, object o2)
        {
        } 

        public static void Print(string s, object o1, object o2, object o3)
        {
        } 
        
        public static void Print(string s, object o1, object o2, object o3, object o4)
        {
        } 

        public static void Print(string s, object o1, object o2, object o3, object o4, object o5)
        {
        }
        
        /// <summary>
        /// Takes the array as a plain parameter rather than params, so callers must build the array
        /// themselves.
        /// </summary>
        public static void Print(string s, object[] ob)
        {
        }
        
        public static void Print(object[] ob)
        {
        }
    }
}
