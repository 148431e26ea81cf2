// Stand-in for the outside shared library's date helpers (Finkit.ManicTime.Shared); each area adds its
// own members in its own file of this partial class.
using System;
using System.Globalization;

namespace Finkit.ManicTime.Shared
{
    public static partial class DateTimeExtensions
    {
        public static DateTime ParseUnixTime(this string value)
        {
            return DateTimeOffset.FromUnixTimeSeconds(long.Parse(value, CultureInfo.InvariantCulture)).UtcDateTime;
        }
    }
}
