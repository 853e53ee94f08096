/*
 * A List<T> whose lookups compare items with the Comparer field instead of default equality.
 * Contains, IndexOf, LastIndexOf and Remove are hidden with new, not overridden, so they apply
 * only through a ListWithComparer reference; through a List<T> reference the base search runs.
 * Remove finds its target through the comparer-based IndexOf.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
	public class ListWithComparer<T> : List<T>
	{
		/// <summary>
		/// Every search calls Comparer.Equals directly, so this must be set before any lookup.
		/// </summary>
		public IEqualityComparer<T> Comparer;


		public ListWithComparer(IEqualityComparer<T> comparer)
		{
			this.Comparer = comparer;
		}


		public ListWithComparer(int capacity, IEqualityComparer<T> comparer) : base(capacity)
		{
			this.Comparer = comparer;
		}


		public ListWithComparer(IEnumerable<T> enumerable, IEqualityComparer<T> comparer) : base(enumerable)
		{
			this.Comparer = comparer;
		}


		public new bool Contains(T item)
		{
			for (int i = 0; i < Count; ++i)
			{
				if (Comparer.Equals(this[i], item))
				{
					return true;
				}
			}

			return false;
		}


		public new int IndexOf(T item)
		{
			return this.IndexOf(item, 0, this.Count);
		}


		public new int IndexOf(T item, int index)
		{
			return this.IndexOf(item, index, this.Count - index);
		}


		public new int IndexOf(T item, int index, int count)
		{
			if (index > Count)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Rejects a negative count or a range running past the end; with Count 5, index 3 and
			// count 3, 3 > 5 - 3 so it throws.
			if (count < 0 || index > this.Count - count)
			{
				throw new ArgumentOutOfRangeException();
			}
			int num = index + count;
			for (int i = index; i < num; i++)
			{
				if (this.Comparer.Equals(this[i], item))
				{
					return i;
				}
			}
			return -1;
		}

		public new int LastIndexOf(T item)
		{
			return this.LastIndexOf(item, this.Count - 1, this.Count);
		}

		public new int LastIndexOf(T item, int index)
		{
			// Searches from index back to the first item.
			return this.LastIndexOf(item, index, index + 1);
		}

		public new int LastIndexOf(T item, int index, int count)
		{
			if (this.Count != 0 && index < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			if (this.Count != 0 && count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			// An empty list returns -1 for any index and count, since the checks above apply only
			// when the list has items.
			if (this.Count == 0)
			{
				return -1;
			}
			if (index >= this.Count)
			{
				throw new ArgumentOutOfRangeException();
			}
			if (count > index + 1)
			{
				throw new ArgumentOutOfRangeException();
			}
			// The loop walks backward over count items ending at index; index 4 and count 2 checks
			// 4, then 3.
			int num = index - count + 1;
			for (int i = index; i >= num; i--)
			{
				if (this.Comparer.Equals(this[i], item))
				{
					return i;
				}
			}
			return -1;
		}

		public new bool Remove(T item)
		{
			int num = this.IndexOf(item);
			if (num >= 0)
			{
				this.RemoveAt(num);
				return true;
			}
			return false;
		}
	}
}
