/*
 * Defines a keyed item store with cursors. An editor holds items of a reference type under keys
 * that it reads and writes through GetKey and SetKey. It also hands out pointers that step through
 * its items by Prev and Next, optionally wrapping. Items are found, added, removed, duplicated or
 * applied by key, by item or by pointer. The whole set can be verified, saved and loaded.
 */
using System;
using System.Collections.Generic;

namespace MT {
    public interface IItemEditorPointer<TKey, TItem> where TItem : class {
        bool IsValid { get; }
        TKey Key { get; }
        TItem Item { get; }
        int Index { get; }

        /// <summary>
        /// Prev and Next report success as a bool, while PrevPointer and NextPointer return a
        /// pointer instead; each takes wrap, which is false by default.
        /// </summary>
        bool Prev(bool wrap = false);
        bool Next(bool wrap = false);
        IItemEditorPointer<TKey, TItem> PrevPointer(bool wrap = false);
        IItemEditorPointer<TKey, TItem> NextPointer(bool wrap = false);

        bool IsFrom(IItemEditor<TKey, TItem> editor);
        bool Retarget(TKey key);
    }

    public interface IItemEditor<TKey, TItem> : IEnumerable<TItem> where TItem : class {
        int ItemCount { get; }

        bool UseSortedPointer { get; set; }
        bool UseAscendingSortedPointer { get; set; }

        TKey GetKey(TItem item);
        void SetKey(TItem item, TKey key);

        bool AddItem(TItem item);

        bool RemoveItem(TKey key);
        bool RemoveItem(TItem item);
        bool RemoveItem(IItemEditorPointer<TKey, TItem> pointer);

        TItem FindItem(TKey key);

        bool ContainsKey(TKey key);
        bool ContainsItem(TItem item);

        IItemEditorPointer<TKey, TItem> GetPointer(TKey key);
        IItemEditorPointer<TKey, TItem> GetPointer(TItem item);
        IItemEditorPointer<TKey, TItem> GetBeginPointer();
        IItemEditorPointer<TKey, TItem> GetEndPointer();

        TItem DuplicateItem(TKey key);
        TItem DuplicateItem(TItem item);
        TItem DuplicateItem(IItemEditorPointer<TKey, TItem> pointer);

        bool ApplyItem(TItem item);
        bool ApplyItem(TKey key, TItem item);
        bool ApplyItem(IItemEditorPointer<TKey, TItem> pointer, TItem item);

        bool Verify();

        bool Save();
        bool Load();
    }
}
