// Stand-in for the outside shared library's SQL Server Compact date helper (Finkit.ManicTime.Common.SqlCe.Helpers).
using System;
using System.Globalization;

namespace Finkit.ManicTime.Common.SqlCe.Helpers
{
    public static class SqlCeDateTimeHelper
    {
        /// <summary>
        /// A stored UTC date as a UTC DateTime; NULL gives null, and a value that is no date throws.
        /// </summary>
        public static DateTime? ParseUtc(object value)
        {
            if (value == null || value is DBNull)
                return null;
            return DateTime.SpecifyKind(Convert.ToDateTime(value, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }
    }
}
