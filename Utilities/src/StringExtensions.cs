/*
 * Provides string extension methods that drop characters or shorten text.
 * RemoveControlAndZalgoCharacters copies a string character by character, skipping control
 * characters and every character listed in four static arrays. The TrimEnd methods cut a string to
 * a maximum length and append a suffix when they cut. The two shorter overloads pass an ellipsis
 * or an empty suffix to the three-argument one.
 */
using System;
using System.Linq;
using System.Text;

namespace Utilities
{
    public static class StringExtensions
    {
        private static readonly char[] ZALGO_CUSTOM = new[]
        {
            '\u0E47', //Thai character Mai Taikhu in substring v็γ ̈̈ ̈̈ ̈̈a​m​p​ί​̈​ ​̈​ρ​h​y​r​e​μ
        };
        private static readonly char[] ZALGO_UP = new[]
        {
            '\u030d', '\u030e', '\u0304', '\u0305', '\u033f', '\u0311', '\u0306', '\u0310', '\u0352', '\u0357', '\u0351',
            '\u0307', '\u0308', '\u030a', '\u0342', '\u0343', '\u0344', '\u034a', '\u034b', '\u034c', '\u0303', '\u0302',
            '\u030c', '\u0350', '\u0300', '\u0301', '\u030b', '\u030f', '\u0312', '\u0313', '\u0314', '\u033d', '\u0309', 
            '\u0363', '\u0364', '\u0365', '\u0366', '\u0367', '\u0368', '\u0369', '\u036a', '\u036b', '\u036c', '\u036d', 
            '\u036e', '\u036f', '\u033e', '\u035b', '\u0346', '\u031a'
        };
		private static readonly char[] ZALGO_DOWN = new[] 
        {
            '\u0316', '\u0317', '\u0318', '\u0319', '\u031c', '\u031d', '\u031e', '\u031f', '\u0320', '\u0324', '\u0325',
			'\u0326', '\u0329', '\u032a', '\u032b', '\u032c', '\u032d', '\u032e', '\u032f', '\u0330', '\u0331', '\u0332',
			'\u0333', '\u0339', '\u033a', '\u033b', '\u033c', '\u0345', '\u0347', '\u0348', '\u0349', '\u034d', '\u034e',
			'\u0353', '\u0354', '\u0355', '\u0356', '\u0359', '\u035a', '\u0323'
        };
        private static readonly char[] ZALGO_MID = new[] 
        {    
			'\u0315', '\u031b', '\u0340', '\u0341', '\u0358', '\u0321', '\u0322', '\u0327', '\u0328', '\u0334', '\u0335',
			'\u0336', '\u034f', '\u035c', '\u035d', '\u035e', '\u035f', '\u0360', '\u0362', '\u0338', '\u0337', '\u0361', 
			'\u0489'
        };

        public static string RemoveControlAndZalgoCharacters(this string inString)
        {
            // Null input returns null instead of throwing, unlike the TrimEnd methods, which read
            // Length directly.
            if (inString == null) return null;

            var outString = new StringBuilder();
            for (var i = 0; i < inString.Length; i++)
            {
                var character = inString[i];
                // A character is kept only if it is in none of the four arrays. Each check is a
                // linear Contains scan, so cost grows with input length times the total array
                // size.
                if (!char.IsControl(character) &&
                    !ZALGO_UP.Contains(character) &&
                    !ZALGO_CUSTOM.Contains(character) &&
                    !ZALGO_MID.Contains(character) &&
                    !ZALGO_DOWN.Contains(character))
                {
                    outString.Append(character);
                }
            }

            return outString.ToString();
        }

        public static string TrimEndAndAddEllipsisIfTooLong(this string originalString, int maxLength)
        {
            const string ellipsis = "...";
            return TrimEndIfTooLong(originalString, maxLength, ellipsis);
        }

        public static string TrimEndIfTooLong(this string originalString, int maxLength)
        {
            return TrimEndIfTooLong(originalString, maxLength, "");
        }

        public static string TrimEndIfTooLong(this string originalString, int maxLength, string longStringSuffix)
        {
            // originalString must not be null. Strings no longer than maxLength come back
            // unchanged. The suffix is added after the cut, so the result can exceed maxLength:
            // abcdef with maxLength 4 and ... gives abcd..., seven characters. A negative
            // maxLength makes Substring throw.
            var newString = originalString.Length > maxLength ? string.Format("{0}{1}",
                    originalString.Substring(0, maxLength), longStringSuffix) : originalString;
            return newString;
        }
    }
}
