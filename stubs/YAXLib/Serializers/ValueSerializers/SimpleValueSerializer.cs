// Stand-in for the missing YAXLib library: only the members this program calls.
using System;
using System.Globalization;

namespace YAXLib.Serializers.ValueSerializers
{
    /// <summary>
    /// Turns simple values (primitives, decimal, string, enums, DateTime, TimeSpan, Guid and their
    /// nullable forms) into invariant-culture text and back.
    /// </summary>
    internal static class SimpleValueSerializer
    {
        public static bool IsSimple(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                || t == typeof(DateTimeOffset) || t == typeof(TimeSpan) || t == typeof(Guid);
        }

        public static string ToText(object value)
        {
            switch (value)
            {
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case DateTime dt:
                    return dt.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset dto:
                    return dto.ToString("o", CultureInfo.InvariantCulture);
                case TimeSpan ts:
                    return ts.ToString("c", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Parses <paramref name="text"/> as <paramref name="type"/>; throws FormatException or
        /// OverflowException when the text does not fit.
        /// </summary>
        public static object FromText(string text, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type);
            if (t != null)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }
            }
            else
            {
                t = type;
            }

            if (t == typeof(string))
            {
                return text;
            }
            text = text.Trim();
            if (t.IsEnum)
            {
                return Enum.Parse(t, text, true);
            }
            if (t == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (t == typeof(char))
            {
                return char.Parse(text);
            }
            if (t == typeof(double))
            {
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (t == typeof(float))
            {
                return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (t == typeof(decimal))
            {
                return decimal.Parse(text, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
            if (t == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (t == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (t == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (t == typeof(Guid))
            {
                return Guid.Parse(text);
            }
            // The remaining primitives are the integer types and pointers; integers parse here.
            return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Brings a value given in an attribute (an int for a long member, an enum's underlying
        /// number, a string) to the member's type.
        /// </summary>
        public static object ChangeType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string s && IsSimple(t))
            {
                return FromText(s, t);
            }
            if (t.IsEnum)
            {
                return Enum.ToObject(t, value);
            }
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }
}
