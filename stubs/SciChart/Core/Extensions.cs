// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SciChart.Core.Extensions
{
    /// <summary>
    /// Extension methods the program calls on values, strings and collections.
    /// </summary>
    public static class ComparableExtensions
    {
        /// <summary>
        /// Converts a numeric value (double, int, decimal, ...) or a DateTime (ticks) to double; null gives NaN.
        /// </summary>
        public static double ToDouble(this IComparable value)
        {
            if (value == null)
            {
                return double.NaN;
            }

            if (value is DateTime dateTime)
            {
                return dateTime.Ticks;
            }

            if (value is TimeSpan timeSpan)
            {
                return timeSpan.Ticks;
            }

            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static bool IsNaN(this double value)
        {
            return double.IsNaN(value);
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the sequence has no element (a string with no character).
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
        {
            return !enumerable.Any();
        }

        /// <summary>
        /// True when the sequence is null or has no element (a null or empty string).
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            return enumerable == null || !enumerable.Any();
        }
    }
}
