/*
 * Converts strings to enum values case-insensitively; the first overload falls back to a default,
 * and the second throws when parsing fails.
 */
using System;

namespace Norberio.Common.Data.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Blank, null and unparsable text all yield defaultValue. Enum.TryParse also accepts
        /// numeric text, so "3" maps to the member with value 3.
        /// </summary>
        public static TEnum ToEnum<TEnum>(this string value, TEnum defaultValue = default(TEnum))
        where TEnum : struct
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            if (Enum.TryParse(value, true, out TEnum result))
            {
                return result;
            }

            return defaultValue;
        }

        public static T ToEnum<T>(this string value, bool ignoreCase = true)
        {
            return (T)Enum.Parse(typeof(T), value, ignoreCase);
        }
    }
}
