/*
 * Keyed item store that pairs a dictionary for lookups with a key list that keeps insertion order,
 * so an index maps back to a key. Subclasses supply GetKey. Nothing here removes items, and an
 * item whose key already exists is refused with false.
 */
using System.Collections.Generic;

namespace MT {
/// <summary>
/// 키로 찾는 아이템 편집기의 기반. 아이템은 추가한 순서대로 위치(Index)를 가진다.
/// </summary>
public abstract class ItemEditorDictionaryBase<TKey, TItem>
	where TItem : class
{
	private readonly Dictionary<TKey, TItem> items = new Dictionary<TKey, TItem>();
	private readonly List<TKey> keys = new List<TKey>();

	public int ItemCount
	{
		get { return keys.Count; }
	}

	public abstract TKey GetKey(TItem item);

	public bool AddItem(TItem item)
	{
		var key = GetKey(item);
		if (item == null || items.ContainsKey(key))
		{
			return false;
		}
		items.Add(key, item);
		keys.Add(key);
		return true;
	}

	public TItem FindItem(TKey key)
	{
		TItem item;
		return items.TryGetValue(key, out item) ? item : null;
	}

	public bool ContainsKey(TKey key)
	{
		return items.ContainsKey(key);
	}

	public TKey IndexToKey(int index)
	{
		// Indexes follow insertion order; an index outside 0 to ItemCount-1 throws.
		return keys[index];
	}

	public int GetCurrentIndex(ItemEditorPointerDictionaryBase<TKey, TItem> pointer)
	{
		// Returns -1 when the pointer's key was never added.
		return keys.IndexOf(pointer.Key);
	}
}

}//	namespace MT
