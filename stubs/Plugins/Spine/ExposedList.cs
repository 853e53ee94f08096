// Stand-in for the Spine runtime (Esoteric Software): ExposedList, a growable list whose backing array (Items) callers index directly up to Count.
using System;

namespace Spine
{
	public class ExposedList<T>
	{
		public T[] Items = new T[4];
		public int Count;

		public void Add(T item)
		{
			if (Count == Items.Length)
				Array.Resize(ref Items, Count * 2);
			Items[Count++] = item;
		}
	}
}
