/*
 * Adds a Contains overload that takes a StringComparison and is built on IndexOf.
 */
using System;

namespace EvleLio.Extension
{
    public static class StringExtension
    {
        public static bool Contains(this string source, string toCheck, System.StringComparison stringComparison)
        {
            // A null or empty string on either side counts as a match, so ("abc", null) returns
            // true.
            if (string.IsNullOrEmpty(toCheck) || string.IsNullOrEmpty(source))
            {
                return true;
            }

            return source?.IndexOf(toCheck, stringComparison) >= 0;
        }
    }
}
