/*
 * Removes an item from an editor and returns a pointer to a neighbouring item.
 */
using UnityEngine;

namespace MT {
public static class ItemEditorExtMethod
{
	//消したポインタの前の要素へのポインタを返す. 
	//消したのが最初の要素の場合はその次の要素へのポインタを返す. 
	//要素がなくなった場合は null を返す. 
	public static IItemEditorPointer<TKey, TItem> 
		RemoveItemAndGetNearPointer<TKey, TItem>(
		this IItemEditor<TKey, TItem> editor, IItemEditorPointer<TKey, TItem> pointer)
		where TItem : class
	{
		// The neighbour is found before removal, while the removed pointer still has a position to
		// step from.
		IItemEditorPointer<TKey, TItem> nearPointer = 
			pointer.PrevPointer() ?? pointer.NextPointer();

		editor.RemoveItem(pointer);
		return nearPointer;
	}

}

}//	namespace MT
