using System;
using System.Globalization;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// String helpers. Each method takes its subject as a "this" parameter, so it reads both as
    /// LgString.NumberToStringWithCommas(x) and as x.NumberToStringWithCommas().
    /// </summary>
    public static class LgString
    {
        /// <summary>
        /// Groups the digits in threes with commas, whatever the machine's culture:
        /// 1234567 becomes "1,234,567", -1500 becomes "-1,500" and 999 stays "999".
        /// </summary>
        public static string NumberToStringWithCommas(this int number)
        {
            return number.ToString("#,0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the text after the last occurrence of the token, e.g. "BelviMex.LgFsm" with "."
        /// gives "LgFsm". Text without the token (or an empty token) comes back unchanged.
        /// </summary>
        public static string TrimToLastIndexOf(this string text, string token)
        {
            string result = text;
            if (!String.IsNullOrEmpty(text) && !String.IsNullOrEmpty(token))
            {
                int index = text.LastIndexOf(token, StringComparison.Ordinal);
                if (index >= 0)
                {
                    result = text.Substring(index + token.Length);
                }
            }
            return result;
        }
    }
}
