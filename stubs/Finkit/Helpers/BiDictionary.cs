// Stand-in for the outside shared library's two-way dictionary (Finkit.ManicTime.Shared.Helpers).
using System.Collections;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers
{
    /// <summary>Pairs that can be looked up from either side; each first and each second value is unique.</summary>
    public class BiDictionary<TFirst, TSecond> : IEnumerable<KeyValuePair<TFirst, TSecond>>
    {
        private readonly Dictionary<TFirst, TSecond> byFirst = new Dictionary<TFirst, TSecond>();
        private readonly Dictionary<TSecond, TFirst> bySecond = new Dictionary<TSecond, TFirst>();

        public void Add(TFirst first, TSecond second)
        {
            bySecond.Add(second, first);
            byFirst.Add(first, second);
        }

        public TFirst this[TSecond second] => bySecond[second];

        public IEnumerator<KeyValuePair<TFirst, TSecond>> GetEnumerator() => byFirst.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
