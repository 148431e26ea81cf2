// Stand-in for the outside shared library's queue helper (Finkit.ManicTime.Shared).
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared
{
    public static class QueueExtensions
    {
        /// <summary>Takes up to count items from the front of the queue, fewer when it runs empty.</summary>
        public static List<T> DequeueRange<T>(this ConcurrentQueue<T> queue, int count)
        {
            var items = new List<T>();
            while (items.Count < count && queue.TryDequeue(out var item))
                items.Add(item);
            return items;
        }
    }
}
