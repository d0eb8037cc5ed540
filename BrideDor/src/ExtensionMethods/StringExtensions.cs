/*
 * Null-tolerant ordinal, case-insensitive string checks: a null on either side gives false rather
 * than throwing, and an empty search value is found at index 0, so ContainsIgnoreCase returns true
 * for it.
 */
using System;

namespace BrideDor.ExtensionMethods
{
    public static class StringExtensions
    {
        public static bool ContainsIgnoreCase(this string str, string value)
        {
            if (str == null || value == null)
            {
                return false;
            }

            return str.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool EqualsIgnoreCase(this string str, string value)
        {
           return str != null &&  str.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }
    }
}
