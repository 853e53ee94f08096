/*
 * Keeps one type's registered instances in the order they were added, each at most once, since Add
 * checks Contains. While IsLiveIterating is set, Remove nulls the slot and counts the mark instead
 * of shifting later items, so a walk by index stays in step. RemoveAllMarked then compacts the
 * list.
 */
using System.Collections.Generic;

namespace Melvezo
{
	/// <summary>
	/// The registered instances of one type (TypeCatalog). While it is live-iterated, removed
	/// instances are only marked and taken out by RemoveAllMarked().
	/// </summary>
	public abstract class ObjectContainer
	{
		protected List<object> values = new List<object>();
		private int markedCount;

		public bool IsLiveIterating;

		public int Count { get { return values.Count - markedCount; } }

		public object FirstValue
		{
			get
			{
				for (int i = 0; i < values.Count; i++)
				{
					if (values[i] != null)
						return values[i];
				}
				return null;
			}
		}

		public void Add(object value)
		{
			if (!values.Contains(value))
				values.Add(value);
		}

		public bool Remove(object value)
		{
			int index = values.IndexOf(value);
			if (index < 0)
				return false;

			if (IsLiveIterating)
			{
				values[index] = null;
				markedCount++;
			}
			else
			{
				values.RemoveAt(index);
			}
			return true;
		}

		public void RemoveNow(int index)
		{
			// Removing a marked slot also drops its mark, so Count stays equal to the number of
			// non-null slots.
			if (values[index] == null)
				markedCount--;
			values.RemoveAt(index);
		}

		public void RemoveAllMarked()
		{
			values.RemoveAll(v => v == null);
			markedCount = 0;
		}

		public void ClearNow()
		{
			values.Clear();
			markedCount = 0;
		}
	}
}
