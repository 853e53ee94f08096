using System.Collections.Generic;

namespace Melvezo
{
    /// A KeyValuePair whose parts can be filled one by one (e.g. as out arguments).
    public struct Pair<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;

        public static explicit operator KeyValuePair<TKey, TValue>(Pair<TKey, TValue> p)
        {
            return new KeyValuePair<TKey, TValue>(p.Key, p.Value);
        }
    }
}
