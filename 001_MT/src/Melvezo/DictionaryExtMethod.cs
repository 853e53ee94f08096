using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public static class DictionaryExtMethod
	{
		public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default(TValue))
		{
			TValue value;
			return key != null && dict.TryGetValue(key, out value) ? value : defaultValue;
		}

		/// The value of key, made with new() and added when missing.
		public static TValue GetOrNew<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key) where TValue : new()
		{
			TValue value;
			if (!dict.TryGetValue(key, out value))
			{
				value = new TValue();
				dict.Add(key, value);
			}
			return value;
		}

		/// True when key was added, false when its value was replaced.
		public static bool AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
		{
			if (dict.TryAdd(key, value))
				return true;
			dict[key] = value;
			return false;
		}

		public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dict, Pair<TKey, TValue> pair)
		{
			dict[pair.Key] = pair.Value;
		}

		public static void Add<TKey, TValue>(this Dictionary<TKey, TValue> dict, Pair<TKey, TValue> pair)
		{
			dict.Add(pair.Key, pair.Value);
		}

		/// An empty Pair of the dictionary's types, to be filled and added.
		public static Pair<TKey, TValue> Pair<TKey, TValue>(this Dictionary<TKey, TValue> dict)
		{
			return default(Pair<TKey, TValue>);
		}

		/// Moves the value of key to newKey (which must be free).
		public static bool Rename<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TKey newKey)
		{
			TValue value;
			if (!dict.TryGetValue(key, out value) || dict.ContainsKey(newKey))
				return false;
			dict.Remove(key);
			dict.Add(newKey, value);
			return true;
		}

		public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this Dictionary<TKey, TValue> dict)
		{
			return (dict == null) ? null : new Dictionary<TKey, TValue>(dict, dict.Comparer);
		}

		public static void CopyFrom<TKey, TValue>(this Dictionary<TKey, TValue> dict, Dictionary<TKey, TValue> source)
		{
			dict.Clear();
			if (source == null)
				return;
			foreach (var kv in source)
				dict.Add(kv.Key, kv.Value);
		}

		/// Same keys with equal values (both null counts as equal).
		public static bool ContentEquals<TKey, TValue>(this Dictionary<TKey, TValue> dict, Dictionary<TKey, TValue> other, Func<TValue, TValue, bool> equals = null)
		{
			if (dict == null || other == null)
				return dict == other;
			if (dict.Count != other.Count)
				return false;
			var comparer = EqualityComparer<TValue>.Default;
			foreach (var kv in dict)
			{
				TValue value;
				if (!other.TryGetValue(kv.Key, out value))
					return false;
				if (equals != null ? !equals(kv.Value, value) : !comparer.Equals(kv.Value, value))
					return false;
			}
			return true;
		}

		public static void Dump<TKey, TValue>(this Dictionary<TKey, TValue> dict)
		{
			Debug.Log(dict.DumpString("\n"));
		}
	}
}
