// Stand-in for the outside shared library's date helpers (Finkit.ManicTime.Shared).
using System;
using System.Globalization;

namespace Finkit.ManicTime.Shared
{
    public static class DateTimeExtensions
    {
        public static DateTime ParseUnixTime(this string value)
        {
            return DateTimeOffset.FromUnixTimeSeconds(long.Parse(value, CultureInfo.InvariantCulture)).UtcDateTime;
        }
    }
}
