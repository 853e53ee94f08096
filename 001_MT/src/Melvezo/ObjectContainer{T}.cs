/*
 * Gives a typed view over ObjectContainer's slots, where a null slot is a removal mark and each
 * accessor here skips it. LiveEnumeration rereads the list by index on every step. GetEnumerator
 * copies the non-null items before handing them out.
 */
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
	public class ObjectContainer<T> : ObjectContainer, IEnumerable<T> where T : class
	{
		public T LastValue
		{
			get
			{
				for (int i = values.Count - 1; 0 <= i; i--)
				{
					if (values[i] != null)
						return (T)values[i];
				}
				return null;
			}
		}

		/// <summary>
		/// The index counts only non-null slots. With slots [a, null, b], index 1 gives b, and any
		/// index past the last item gives null.
		/// </summary>
		public T ElementAtOrDefault(int index)
		{
			for (int i = 0; i < values.Count; i++)
			{
				if (values[i] == null)
					continue;
				if (index == 0)
					return (T)values[i];
				index--;
			}
			return null;
		}

		// Sees the instances added during the iteration; skips the removed ones.
		public IEnumerable<T> LiveEnumeration()
		{
			for (int i = 0; i < values.Count; i++)
			{
				var value = values[i] as T;
				if (value != null)
					yield return value;
			}
		}

		// Iterates a snapshot: the container may change meanwhile.
		public IEnumerator<T> GetEnumerator()
		{
			var snapshot = new List<T>(Count);
			for (int i = 0; i < values.Count; i++)
			{
				if (values[i] != null)
					snapshot.Add((T)values[i]);
			}
			return snapshot.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
