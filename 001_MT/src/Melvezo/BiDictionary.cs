/*
 * Keeps two dictionaries in step so that each pair can be looked up from either side. Add and
 * RemoveFirst change both maps, ToSecondOrDefault reads the forward map, and enumeration walks the
 * forward map.
 */
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    /// One-to-one map that looks up both ways. (BiDictionaryJsonConverter reads and writes both maps by name.)
    public class BiDictionary<TFirst, TSecond> : IEnumerable<KeyValuePair<TFirst, TSecond>>
    {
        private Dictionary<TFirst, TSecond> FirstToSecond = new Dictionary<TFirst, TSecond>();
        private Dictionary<TSecond, TFirst> SecondToFirst = new Dictionary<TSecond, TFirst>();

        public void Add(TFirst first, TSecond second)
        {
            // Dictionary.Add throws when the key is already present in either map.
            FirstToSecond.Add(first, second);
            SecondToFirst.Add(second, first);
        }

        public TSecond ToSecondOrDefault(TFirst first)
        {
            TSecond second;
            // A missing key returns the default value, for example null for a string or 0 for an
            // int.
            return FirstToSecond.TryGetValue(first, out second) ? second : default(TSecond);
        }

        public bool RemoveFirst(TFirst first)
        {
            TSecond second;
            if (!FirstToSecond.TryGetValue(first, out second)) return false;
            FirstToSecond.Remove(first);
            // The reverse entry is removed by the value found in the forward map.
            SecondToFirst.Remove(second);
            return true;
        }

        public void Clear()
        {
            FirstToSecond.Clear();
            SecondToFirst.Clear();
        }

        public IEnumerator<KeyValuePair<TFirst, TSecond>> GetEnumerator()
        {
            // Only the forward map is enumerated, as pairs of first and second.
            return FirstToSecond.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
