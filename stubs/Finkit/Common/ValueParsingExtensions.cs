// Stand-in for the outside shared library's value parsers (Finkit.ManicTime.Common): they turn a column value read
// from the source database into the type a row needs.
using System;
using System.Globalization;

namespace Finkit.ManicTime.Common
{
    public static class ValueParsingExtensions
    {
        public static string ParseToString(this object value)
        {
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string ParseToStringOrDefault(this object value, string defaultValue)
        {
            return value.ParseToString() ?? defaultValue;
        }

        /// <summary>
        /// A color stored as its ARGB number.
        /// </summary>
        public static int ParseToColor(this object value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A duration stored as ticks, or as text such as "01:30:00".
        /// </summary>
        public static TimeSpan ParseToTimeSpan(this object value)
        {
            if (value is TimeSpan timeSpan)
                return timeSpan;
            if (value is string text)
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            return TimeSpan.FromTicks(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        public static bool ParseToBoolean(this object value)
        {
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }
}
