using System;
using System.Linq;

namespace ElneLio
{
    public static class StringHelper
    {
        /// <summary>
        /// Splits on any of the separators; with removeEmpty the empty parts are dropped, so
        /// "[1, 2]" split on '[', ']', ',' and ' ' gives "1" and "2".
        /// </summary>
        public static string[] Split(string value, char[] separators, bool removeEmpty)
        {
            return value.Split(separators, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
        }

        /// <summary>
        /// True for a non-empty string of hex digits of even length, two digits per byte.
        /// </summary>
        public static bool IsHexString(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length % 2 != 0)
            {
                return false;
            }

            return value.All(Uri.IsHexDigit);
        }
    }
}
