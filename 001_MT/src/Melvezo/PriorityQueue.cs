/*
 * Sorted-list priority queue: Enqueue binary-searches the insertion point and inserts there, while
 * PeekValue and Dequeue work at index 0. As a result the smallest key is always first, and equal
 * keys keep their insertion order.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
	/// 키가 작은 것부터 꺼내는 큐. 키가 같으면 넣은 순서대로 나온다 (DelayedMessageQueue).
	public class PriorityQueue<TKey, TValue>
	{
		private List<KeyValuePair<TKey, TValue>> items = new List<KeyValuePair<TKey, TValue>>();
		private IComparer<TKey> comparer = Comparer<TKey>.Default;

		public int Count
		{
			get { return items.Count; }
		}

		public void Enqueue(TKey key, TValue value)
		{
			// 같은 키들의 뒤에 넣는다.
			int lo = 0;
			int hi = items.Count;
			while (lo < hi)
			{
				// Finds the first key greater than the new one: keys [1, 2, 2, 3] with new key 2
				// end at lo = 3, after both 2s.
				int mid = (lo + hi) / 2;
				if (comparer.Compare(items[mid].Key, key) <= 0)
					lo = mid + 1;
				else
					hi = mid;
			}
			items.Insert(lo, new KeyValuePair<TKey, TValue>(key, value));
		}

		public TValue PeekValue()
		{
			// Dequeue goes through here too, so both throw on an empty queue.
			if (items.Count == 0)
				throw new InvalidOperationException("PriorityQueue is empty");
			return items[0].Value;
		}

		public TValue Dequeue()
		{
			var value = PeekValue();
			// Removing the head shifts the rest of the list down by one.
			items.RemoveAt(0);
			return value;
		}

		/// match에 맞는 첫 항목을 지운다.
		public bool Remove(Predicate<KeyValuePair<TKey, TValue>> match)
		{
			// Only the first match in key order is removed; later matches stay.
			var index = items.FindIndex(match);
			if (index < 0)
				return false;
			items.RemoveAt(index);
			return true;
		}

		public void Clear()
		{
			items.Clear();
		}
	}
}
