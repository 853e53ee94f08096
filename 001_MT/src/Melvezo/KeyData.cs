/*
 * Holds a serializable list of string key/value pairs kept in ascending key order. Lookups use
 * binary search through one shared probe object and comparer. AddKey and AddTagKey append an entry
 * and then re-sort. Find, FindKeyValue, Set and RemoveKey all search the same way. The Get methods
 * parse a found value into a Unity vector or quaternion and fall back to a default when the key is
 * missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{
	[Serializable]
	public class KeyData
	{
		/// <summary>
		/// The probe's Key is overwritten on every lookup, and it is shared by all KeyData
		/// instances. Lookups must therefore not overlap across threads.
		/// </summary>
		static private KeyValue bsKv = new KeyValue();
		static private IComparer<KeyValue> comparer = new Comparer();

		public string IsntanceName;
		public string PrefabName;
		public List<KeyValue> KeyValues = new List<KeyValue>();

		public bool AddKey(string key)
		{
			// KeyValues는 항상 오름차순으로 정렬된 상태를 유지한다.
			// 검색에 O(log(n))걸리는 대신 new가 한 번 발생한다.
			KeyValue kv = FindKeyValue(key);
			if (kv != null)
			{
				// 이미 존재한다.
				return false;
			}

			kv = new KeyValue();
			kv.Key = key;
			KeyValues.Add(kv);
			// Re-sorting after each append restores the order that every BinarySearch here relies
			// on.
			KeyValues.Sort(comparer);
			return true;
		}

		public bool AddTagKey(string key, string value)
		{
			// 값을 정확하게 지정하지 못했어도 키/값의 형태로 저장된 이상 '#'을 붙여 준다.
			if (!key.StartsWith("#"))
			{
				// Example: AddTagKey("color", "red") stores key "#color", so later lookups must
				// pass "#color".
				key = '#' + key;
			}

			KeyValue kv = FindKeyValue(key);
			if (kv != null)
			{
				// 이미 존재한다.
				kv.Value = value;
				// The existing tag takes the new value, but false is returned because no entry was
				// added.
				return false;
			}

			kv = new KeyValue();
			kv.Key = key;
			kv.Value = value;
			KeyValues.Add(kv);
			KeyValues.Sort(comparer);
			return true;
		}

		public string Find(string key)
		{
			bsKv.Key = key;
			int index = KeyValues.BinarySearch(bsKv, comparer);
			// BinarySearch returns a negative number when the key is absent. A present key whose
			// Value is null also yields null.
			return index < 0 ? null : KeyValues[index].Value;
		}

		public string FindSurfix(string surfix)
		{
			// Linear scan in sorted key order that returns the first match. Example: with keys
			// "A.x" and "B.x" and surfix ".x", the value of "A.x" is returned.
			for (int i = 0; i < KeyValues.Count; i++)
			{
				var kv = KeyValues[i];
				if (kv.Key.EndsWith(surfix))
				{
					return kv.Value;
				}
			}

			return null;
		}

		public KeyValue FindKeyValue(string key)
		{
			bsKv.Key = key;
			int index = KeyValues.BinarySearch(bsKv, comparer);
			return index < 0 ? null : KeyValues[index];
		}

		public string GetString(string key)
		{
			string str = Find(key);
			return str ?? string.Empty;
		}

		public Vector2 GetVector2(string key)
		{
			string str = Find(key);
			// A missing key or empty value gives Vector2.zero without parsing.
			return str.IsNullOrEmpty() ? Vector2.zero : str.ToVector2();
		}

		public Vector3 GetVector3(string key)
		{
			string str = Find(key);
			return str.IsNullOrEmpty() ? Vector3.zero : str.ToVector3();
		}

		public Vector4 GetVector4(string key)
		{
			string str = Find(key);
			return str.IsNullOrEmpty() ? Vector4.zero : str.ToVector4();
		}

		public Quaternion GetQuaternion(string key)
		{
			string str = Find(key);
			// A missing value gives identity, not an all-zero quaternion.
			return str.IsNullOrEmpty() ? Quaternion.identity : str.ToQuaternion();
		}

		public bool Set(string key, string value)
		{
			KeyValue kv = FindKeyValue(key);
			// Set only updates keys that already exist, and never adds one.
			if (kv == null)
			{
				return false;
			}

			kv.Value = value;
			return true;
		}

		public bool RemoveKey(string key)
		{
			// 만약 같은 키가 여럿 존재하면 하나만 삭제한다.
			int index = FindIndex(key);
			if (index >= 0)
			{
				KeyValues.RemoveAt(index);
				return true;
			}

			return false;
		}

		private int FindIndex(string key)
		{
			bsKv.Key = key;
			return KeyValues.BinarySearch(bsKv, comparer);
		}


		[Serializable]
		public class KeyValue
		{
			public string Key;
			public string Value;
		}

		private class Comparer : IComparer<KeyValue>
		{
			/// <summary>
			/// string.Compare defines the order for every sort and search in this class.
			/// </summary>
			public int Compare(KeyValue l, KeyValue r)
			{
				return string.Compare(l.Key, r.Key); // culture-sensitive
			}
		}
	}
}
