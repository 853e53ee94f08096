/*
 * Points at an item of a dictionary-based editor by storing only its key; the item and index are
 * looked up from the editor on every access. Prev and Next move this pointer, while PrevPointer
 * and NextPointer return new pointers to the same editor; all four share PrevKey and NextKey.
 */
using System;
using UnityEngine;

namespace MT {
public class ItemEditorPointerDictionaryBase<TKey, TItem> : IItemEditorPointer<TKey, TItem>
	where TItem : class
{
	private ItemEditorDictionaryBase<TKey, TItem> editor;

	public ItemEditorPointerDictionaryBase(ItemEditorDictionaryBase<TKey, TItem> editor_, TKey key)
	{
		editor = editor_;
		Key = key;
	}

	public bool IsValid
	{
		// This is recomputed on each read, so removing the key from the editor invalidates the
		// pointer without the pointer being told.
		get { return Index != -1; }
	}

	public TKey Key
	{
		get;
		private set;
	}

	public TItem Item
	{
		get { return editor.FindItem(Key); }
	}

	public int Index
	{
		get { return editor.GetCurrentIndex(this); }
	}

	public bool Prev(bool wrap = false)
	{
		TKey newKey;
		if (!PrevKey(out newKey, wrap))
		{
			return false;
		}
		Key = newKey;
		return true;
	}

	public bool Next(bool wrap = false)
	{
		TKey newKey;
		if (!NextKey(out newKey, wrap))
		{
			return false;
		}
		Key = newKey;
		return true;
	}

	public IItemEditorPointer<TKey, TItem> PrevPointer(bool wrap = false)
	{
		TKey newKey;
		if (!PrevKey(out newKey, wrap))
		{
			return null;
		}
		return new ItemEditorPointerDictionaryBase<TKey, TItem>(editor, newKey);
	}

	public IItemEditorPointer<TKey, TItem> NextPointer(bool wrap = false)
	{
		TKey newKey;
		if (!NextKey(out newKey, wrap))
		{
			return null;
		}
		return new ItemEditorPointerDictionaryBase<TKey, TItem>(editor, newKey);
	}

	public bool IsFrom(IItemEditor<TKey, TItem> editor_)
	{
		return object.ReferenceEquals(editor, editor_);
	}

	/// <summary>
	/// Unlike the constructor, which accepts any key, this leaves Key unchanged when the editor
	/// lacks the key.
	/// </summary>
	public bool Retarget(TKey key)
	{
		if (!editor.ContainsKey(key))
		{
			return false;
		}
		Key = key;
		return true;
	}

	private bool PrevKey(out TKey newKey, bool wrap = false)
	{
		// Assigned first so that every failing return still sets the out value.
		newKey = default(TKey);
		int index = Index;
		if (index == -1)
		{
			return false;
		}
		if (wrap)
		{
			// With wrap, the first-item check is skipped and the step is left to RotateDec.
			newKey = editor.IndexToKey(Melvezo.IntExtMethod.RotateDec(index, editor.ItemCount));
			return true;
		}
		if (index == 0)
		{
			return false;
		}
		newKey = editor.IndexToKey(index - 1);
		return true;
	}

	private bool NextKey(out TKey newKey, bool wrap = false)
	{
		newKey = default(TKey);
		int index = Index;
		if (index == -1)
		{
			return false;
		}
		if (wrap)
		{
			newKey = editor.IndexToKey(Melvezo.IntExtMethod.RotateInc(index, editor.ItemCount));
			return true;
		}
		// For example, with three items, index 2 is the last one, so this returns false.
		if (index == editor.ItemCount - 1)
		{
			return false;
		}
		newKey = editor.IndexToKey(index + 1);
		return true;
	}
}

}//	namespace MT
