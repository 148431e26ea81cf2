// Stand-in for the outside shared library's dictionary helpers (Finkit.ManicTime.Shared).
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds every pair; a key already present throws, as Add does.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var item in items)
                dictionary.Add(item.Key, item.Value);
        }
    }
}
