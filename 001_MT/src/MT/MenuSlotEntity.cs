/*
 * Base for slots that sit inside a menu. The owner sets visibility and enable state directly,
 * while each slot reports a priority and whether it can be displayed. A slot asks its owner to
 * re-evaluate by dispatching RefreshVisibleCall carrying itself.
 */
using System;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public abstract class MenuSlotEntity : ResettableEntity
    {
        public class RefreshVisibleCall : MessageBase
        {
            public MenuSlotEntity Menu;
        }

        public abstract RectTransform RectTr { get; protected set; }
        public abstract Button Button { get; protected set; }
        public bool IsVisible { get; protected set; }

        /// <summary>
        /// Public so the owning menu can read it or replace it; subclasses use it to filter the
        /// owner's visibility decision.
        /// </summary>
        public Func<bool, bool> CheckVisibleCondition;

        public abstract float GetPriority();
        public abstract bool IsDisplayable();

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
            IsVisible = false;
        }

        public void SetVisible(bool value)
        {
            IsVisible = value;
            RectTr.SetActive(value);
        }

        public void SetEnable(bool value)
        {
            Button.enabled = value;
        }

        public void SetParent(RectTransform parent)
        {
            // Reparents without keeping the world position. For a non-null parent, it then centers
            // the slot on its anchors.
            RectTr.SetParent(parent, false);
            if (parent != null)
                RectTr.anchoredPosition = Vector2.zero;
        }

        // 슬롯을 가진 메뉴에게 보이기 상태 갱신을 요청
        protected void RefreshVisible()
        {
            new RefreshVisibleCall { Menu = this }.Dispatch();
        }
    }
}
