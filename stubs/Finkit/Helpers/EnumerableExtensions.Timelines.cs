// Stand-in for the outside shared library's collection helpers (Finkit.ManicTime.Shared.Helpers): batching.
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static partial class EnumerableExtensions
    {
        /// <summary>
        /// Splits the items, read lazily, into arrays of batchSize items; the last may be shorter.
        /// </summary>
        public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> items, int batchSize = 1000)
        {
            var batch = new List<T>(batchSize);
            foreach (var item in items)
            {
                batch.Add(item);
                if (batch.Count == batchSize)
                {
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }
            if (batch.Count > 0)
                yield return batch.ToArray();
        }
    }
}
