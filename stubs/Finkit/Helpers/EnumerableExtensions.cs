// Stand-in for the outside shared library's collection helpers (Finkit.ManicTime.Shared.Helpers).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// Splits the items, read lazily, into arrays of batchSize items; the last may be shorter.
        /// </summary>
        public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> items, int batchSize = 1000) => items.Chunk(batchSize);
    }
}
