/*
 * HashSet helpers for bulk add, clone, copy-in and content comparison, which uses SetEquals by
 * default or a pairwise predicate search.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
	public static class HashSetExtMethod
	{
		public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
		{
			set.UnionWith(items);
		}

		public static HashSet<T> Clone<T>(this HashSet<T> set)
		{
			// Passing set.Comparer keeps a custom comparer, such as a case-insensitive one, in the
			// clone.
			return (set == null) ? null : new HashSet<T>(set, set.Comparer);
		}

		public static void CopyFrom<T>(this HashSet<T> set, IEnumerable<T> source)
		{
			set.Clear();
			if (source != null)
				set.UnionWith(source);
		}

		/// Same items (both null counts as equal); with equals, each item must match one of the other set.
		public static bool ContentEquals<T>(this HashSet<T> set, HashSet<T> other, Func<T, T, bool> equals = null)
		{
			if (set == null || other == null)
				return set == other;
			if (set.Count != other.Count)
				return false;
			if (equals == null)
				return set.SetEquals(other);
			// Each item of set scans other until equals returns true, so the cost grows with the
			// product of the two counts.
			foreach (var item in set)
			{
				bool found = false;
				foreach (var o in other)
				{
					if (equals(item, o)) { found = true; break; }
				}
				if (!found)
					return false;
			}
			return true;
		}
	}
}
