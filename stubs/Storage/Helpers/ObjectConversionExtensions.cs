// Stand-in for the outside storage library's value conversions (Shared.Storage.Helpers) on values read from a database.
using System;
using System.Globalization;

namespace Shared.Storage.Helpers
{
    public static class ObjectConversionExtensions
    {
        public static int ToInt(this object value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static int? ToIntNullable(this object value)
        {
            return value == null || value is DBNull ? (int?)null : value.ToInt();
        }

        public static string ToText(this object value)
        {
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool ToBool(this object value)
        {
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public static DateTime? ToDateTimeNullable(this object value)
        {
            return value == null || value is DBNull ? (DateTime?)null : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }
    }
}
