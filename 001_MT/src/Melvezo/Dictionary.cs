/*
 * Provides maps keyed by two or three keys, built from nested standard dictionaries. The two-key
 * map creates an inner dictionary for a first key on its first Add. In Remove it drops that inner
 * dictionary again once it is empty, so Raw never keeps an empty inner map. The three-key map
 * nests two-key maps under its first key.
 */
using System.Collections.Generic;

namespace Melvezo
{
    /// Dictionary looked up by two keys; Raw holds it as key1 -> (key2 -> value).
    public class Dictionary<TKey1, TKey2, TValue>
    {
        /// <summary>
        /// Kept to build every inner dictionary, since those are created later, one per first key.
        /// </summary>
        private readonly IEqualityComparer<TKey2> comparer2;

        public System.Collections.Generic.Dictionary<TKey1, System.Collections.Generic.Dictionary<TKey2, TValue>> Raw { get; private set; }

        /// <summary>
        /// Null comparers select the default equality for each key type.
        /// </summary>
        public Dictionary() : this(null, null)
        {
        }

        public Dictionary(IEqualityComparer<TKey1> comparer1, IEqualityComparer<TKey2> comparer2_)
        {
            comparer2 = comparer2_;
            Raw = new System.Collections.Generic.Dictionary<TKey1, System.Collections.Generic.Dictionary<TKey2, TValue>>(comparer1);
        }

        public void Add(TKey1 key1, TKey2 key2, TValue value)
        {
            System.Collections.Generic.Dictionary<TKey2, TValue> inner;
            if (!Raw.TryGetValue(key1, out inner))
            {
                inner = new System.Collections.Generic.Dictionary<TKey2, TValue>(comparer2);
                Raw.Add(key1, inner);
            }
            // An existing (key1, key2) pair makes Dictionary.Add throw.
            inner.Add(key2, value);
        }

        public bool Remove(TKey1 key1, TKey2 key2)
        {
            System.Collections.Generic.Dictionary<TKey2, TValue> inner;
            if (!Raw.TryGetValue(key1, out inner) || !inner.Remove(key2)) return false;
            // Example: with only ("a", 1) stored, Remove("a", 1) empties the inner map and removes
            // "a" from Raw too.
            if (inner.Count == 0) Raw.Remove(key1);
            return true;
        }

        public bool TryGetValue(TKey1 key1, TKey2 key2, out TValue value)
        {
            System.Collections.Generic.Dictionary<TKey2, TValue> inner;
            // A missing first key gives false and the default value, without creating an inner
            // map.
            if (Raw.TryGetValue(key1, out inner)) return inner.TryGetValue(key2, out value);
            value = default(TValue);
            return false;
        }

        public TValue GetOrDefault(TKey1 key1, TKey2 key2)
        {
            TValue value;
            return TryGetValue(key1, key2, out value) ? value : default(TValue);
        }

        public bool Contains(TKey1 key1, TKey2 key2)
        {
            TValue value;
            return TryGetValue(key1, key2, out value);
        }

        public void Clear()
        {
            Raw.Clear();
        }
    }

    /// Dictionary looked up by three keys.
    public class Dictionary<TKey1, TKey2, TKey3, TValue>
    {
        /// <summary>
        /// Inner maps use default comparers and, with no Remove here, are never pruned.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<TKey1, Dictionary<TKey2, TKey3, TValue>> raw
            = new System.Collections.Generic.Dictionary<TKey1, Dictionary<TKey2, TKey3, TValue>>();

        public void Add(TKey1 key1, TKey2 key2, TKey3 key3, TValue value)
        {
            Dictionary<TKey2, TKey3, TValue> inner;
            if (!raw.TryGetValue(key1, out inner))
            {
                inner = new Dictionary<TKey2, TKey3, TValue>();
                raw.Add(key1, inner);
            }
            inner.Add(key2, key3, value);
        }

        public bool TryGetValue(TKey1 key1, TKey2 key2, TKey3 key3, out TValue value)
        {
            Dictionary<TKey2, TKey3, TValue> inner;
            // The lookup passes through both levels; a missing key at either level gives false and
            // the default value.
            if (raw.TryGetValue(key1, out inner)) return inner.TryGetValue(key2, key3, out value);
            value = default(TValue);
            return false;
        }

        public TValue GetOrDefault(TKey1 key1, TKey2 key2, TKey3 key3)
        {
            TValue value;
            return TryGetValue(key1, key2, key3, out value) ? value : default(TValue);
        }

        public void Clear()
        {
            raw.Clear();
        }
    }
}
