using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public static class ListExtMethod
	{
		public static bool IsEmpty<T>(this List<T> list)
		{
			return list.Count == 0;
		}

		public static T LastElement<T>(this List<T> list)
		{
			return list[list.Count - 1];
		}

		public static T RemoveLast<T>(this List<T> list)
		{
			var last = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return last;
		}

		/// Item at index, or default when index is out of the list.
		public static T GetOrDefault<T>(this List<T> list, int index)
		{
			return (0 <= index && index < list.Count) ? list[index] : default(T);
		}

		public static bool AddIfNotExist<T>(this List<T> list, T item)
		{
			if (list.Contains(item))
				return false;
			list.Add(item);
			return true;
		}

		/// Appends count items (default or value).
		public static void Fill<T>(this List<T> list, int count, T value = default(T))
		{
			for (int i = 0; i < count; ++i)
				list.Add(value);
		}

		/// Inserts before the first item for which insertBefore is true, else adds at the end.
		public static void InsertOrAdd<T>(this List<T> list, T item, Predicate<T> insertBefore)
		{
			InsertOrAdd(list, list.FindIndex(insertBefore), item);
		}

		/// Inserts at index when it is inside the list, else adds at the end.
		public static void InsertOrAdd<T>(this List<T> list, int index, T item)
		{
			if (0 <= index && index < list.Count)
				list.Insert(index, item);
			else
				list.Add(item);
		}

		/// Removes by moving the last item into the hole (order not kept, no shifting).
		public static void SwitchingRemoveAt<T>(this List<T> list, int index)
		{
			int last = list.Count - 1;
			if (index != last)
				list[index] = list[last];
			list.RemoveAt(last);
		}

		public static bool SwitchingRemove<T>(this List<T> list, T item)
		{
			int index = list.IndexOf(item);
			if (index < 0)
				return false;
			list.SwitchingRemoveAt(index);
			return true;
		}

		/// Puts newItem in the place of oldItem.
		public static bool Replace<T>(this List<T> list, T oldItem, T newItem)
		{
			int index = list.IndexOf(oldItem);
			if (index < 0)
				return false;
			list[index] = newItem;
			return true;
		}

		public static T FindByKey<T, TKey>(this List<T> list, Func<T, TKey> keyOf, TKey key)
		{
			var comparer = EqualityComparer<TKey>.Default;
			foreach (var item in list)
			{
				if (comparer.Equals(keyOf(item), key))
					return item;
			}
			return default(T);
		}

		public static T FindByKey<T, TKey>(this List<T> list, Func<T, TKey, bool> match, TKey key)
		{
			foreach (var item in list)
			{
				if (match(item, key))
					return item;
			}
			return default(T);
		}

		public static T FirstCastable<T>(this IEnumerable<object> list) where T : class
		{
			foreach (var item in list)
			{
				var t = item as T;
				if (t != null)
					return t;
			}
			return null;
		}

		public static List<T> Clone<T>(this List<T> list)
		{
			return (list == null) ? null : new List<T>(list);
		}

		public static void CopyFrom<T>(this List<T> list, IEnumerable<T> source)
		{
			list.Clear();
			if (source != null)
				list.AddRange(source);
		}

		/// Same items in the same order (both null counts as equal).
		public static bool ContentEquals<T>(this List<T> list, List<T> other)
		{
			return ContentEquals(list, other, null);
		}

		public static bool ContentEquals<T>(this List<T> list, List<T> other, Func<T, T, bool> equals)
		{
			if (list == null || other == null)
				return list == other;
			if (list.Count != other.Count)
				return false;
			var comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < list.Count; ++i)
			{
				if (equals != null ? !equals(list[i], other[i]) : !comparer.Equals(list[i], other[i]))
					return false;
			}
			return true;
		}

		/// Cleans up every entity and empties the list.
		public static void Cleanup<T>(this List<T> list) where T : EntityBase
		{
			foreach (var e in list)
				e.SafeCleanup();
			list.Clear();
		}

		/// Destroys every game object and empties the list.
		public static void Cleanup(this List<GameObject> list)
		{
			list.DestroyAll();
		}

		/// Index of the first item equal to item, -1 when none.
		public static int FindIndex<T>(this List<T> list, T item)
		{
			return list.IndexOf(item);
		}

		/// Removes the first item for which match is true.
		public static bool Remove<T>(this List<T> list, Predicate<T> match)
		{
			int index = list.FindIndex(match);
			if (index < 0)
				return false;
			list.RemoveAt(index);
			return true;
		}
	}
}
