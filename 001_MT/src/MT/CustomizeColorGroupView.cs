/*
 * Groups color item views under one prefab row, with a cover shown when the group is disabled.
 * Each added item is parented to the row and kept in a list so Cleanup can release all of them
 * together.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MT.Common;
using MT.Model;

namespace MT
{
    public class CustomizeColorGroupView : ResettableEntity<RectTransform, bool>
    {
        [Prefab("UI/CustomizeColorGroup", null, "CustomizeColorGroup")]
        private RectTransform tr = null;
        [Prefab("UI/CustomizeColorGroup", null, null, ChildPath = "Disabled")]
        private RectTransform disabledCoverTr = null;

        private List<CustomizeColorItemView> items = new List<CustomizeColorItemView>();

        protected override bool OnSetup(RectTransform parent, bool groupDisabled)
        {
            tr.SetParent(parent, false);
            tr.SetActive(true);

            disabledCoverTr.SetActive(groupDisabled);

            return true;
        }

        protected override void OnCleanup()
        {
            Smart.Cleanup(ref items);
        }

        public CustomizeColorItemView AddColorItem(CostumeItemType itemType, ColorPresetItem presetItem)
        {
            var itemView = new CustomizeColorItemView();
            itemView.Setup(tr, itemType, presetItem);

            items.Add(itemView);

            // Moving the cover to the last sibling after every add keeps it drawn above all items,
            // including the one just added.
            disabledCoverTr.SetAsLastSibling();

            return itemView;
        }
    }
}
