using System;

namespace Utilities
{
    /// <summary>
    /// System level output class
    /// </summary>
    public static class SystemOutput
    {
        /// <summary>
        /// Output is off by default, so every WriteLine does nothing until this is set to true.
        /// </summary>
        private static bool _writeToSystemLog = false;

        /// <summary>
        /// Set whether System Output writes to the system log (Console)
        /// </summary>
        public static bool WriteToSystemLog
        {
            get { return _writeToSystemLog; }
            set { _writeToSystemLog = value; }
        }

        /// <summary>
        /// Write item to the SystemOutput console
        /// </summary>
        public static void WriteLine(object item)
        {
            if (_writeToSystemLog)
            {
                // item is dereferenced only while output is enabled, so a null item throws only
                // then.
                Console.WriteLine(String.Format("{0} {1} {2}", _prefix, DateTime.Now.ToString(), item.ToString()));
            }
        }

        /// <summary>
        /// This is declared after the field above. Static initializers run in textual order, but
        /// nothing reads _prefix during initialization, so the order is harmless.
        /// </summary>
        private static string _prefix = "RenmeRia";

        /// <summary>
        /// Write item to the SystemOutput console
        /// </summary>
        public static void WriteLine(string s, params object[] p)
        {
            if (_writeToSystemLog)
            {
                // The format string s is applied only when output is enabled, so a malformed
                // format throws FormatException only then.
                Console.WriteLine("{0} {1} {2}", _prefix, DateTime.Now.ToString(), String.Format(s, p));
            }
        }

        /// <summary>
        /// Write item to the SystemOutput console
        /// </summary>
        public static void WriteLine(string s, object arg0)
        {
            if (_writeToSystemLog)
            {
                Console.WriteLine("{0} {1} {2}", _prefix, DateTime.Now.ToString(), string.Format(s, arg0));
            }
        }

        /// <summary>
        /// Write item to the SystemOutput console
        /// </summary>
        public static void WriteLine(string s, object arg0, object arg1)
        {
            if (_writeToSystemLog)
            {
                Console.WriteLine("{0} {1} {2}", _prefix, DateTime.Now.ToString(), String.Format(s, arg0, arg1));
            }
        }

        /// <summary>
        /// Write item to the SystemOutput console
        /// </summary>
        public static void WriteLine(string s, object arg0, object arg1, object arg2)
        {
            if (_writeToSystemLog)
            {
                Console.WriteLine("{0} {1} {2}", _prefix, DateTime.Now.ToString(), String.Format(s, arg0, arg1, arg2));
            }
        }
    }
}
