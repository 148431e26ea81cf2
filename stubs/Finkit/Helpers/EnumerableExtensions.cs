// Stand-in for the outside shared library's collection helpers (Finkit.ManicTime.Shared.Helpers); each area adds its
// own members in its own file of this partial class.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static partial class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
