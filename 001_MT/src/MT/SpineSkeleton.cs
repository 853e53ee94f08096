/*
 * Wraps one Spine skeleton's transform, animation state and renderer, and passes slot, skin, color
 * and bone edits to a SkeletonHelper. It also recolors a whole category of slots by name suffix,
 * resets the setup pose while optionally keeping the current slot colors, and updates the skeleton
 * immediately. SortingOrder is virtual so a UI subclass can read it from a Canvas instead of a
 * Renderer. Cleanup destroys the GameObject and sets Tr to null.
 */
using System.Collections.Generic;
using Melvezo;
using Spine;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 스파인 스켈레톤 하나(SkeletonAnimation)와 그 슬롯, 스킨, 색, 본 조작을 감쌉니다.
    /// </summary>
    public class SpineSkeleton
    {
        #region Field and Property

        private readonly SkeletonHelper helper;
        private readonly Renderer renderer;

        public SpineSkeleton(Transform tr, Skeleton skeleton, Spine.AnimationState state)
        {
            Tr = tr;
            State = state;
            helper = new SkeletonHelper(skeleton);
            // This may be null, for example on a GameObject built for SkeletonGraphic.
            // SortingOrder handles that by returning 0 and ignoring writes.
            renderer = tr.GetComponent<Renderer>();
        }

        public Transform Tr { get; private set; }
        public Spine.AnimationState State { get; private set; }
        public Skeleton Skeleton { get { return helper.Skeleton; } }
        public HashSet<string> IgnoreSlots { get { return helper.IgnoreSlots; } }

        public virtual int SortingOrder
        {
            get { return renderer != null ? renderer.sortingOrder : 0; }
            set
            {
                if (renderer != null)
                    renderer.sortingOrder = value;
            }
        }

        #endregion Field and Property

        #region Public

        public void NewSkin(string skinName) { helper.NewSkin(skinName); }
        public void ClearSkin() { helper.ClearSkin(); }
        public Skin GetSkin(string skinName) { return helper.GetSkin(skinName); }
        public Slot FindSlot(string slotName) { return helper.FindSlot(slotName); }
        public Bone FindBone(string boneName) { return helper.FindBone(boneName); }
        public void SetSlot(string slotName, Skin skin) { helper.SetSlot(slotName, skin); }
        public void SetSlots(string category, Skin skin) { helper.SetSlots(category, skin); }
        public void SetColor(string slotName, Color color) { helper.SetColor(slotName, color); }
        public void SetScale(string boneName, float scale) { helper.SetScale(boneName, scale); }
        public void SetScale(string boneName, float scaleX, float scaleY) { helper.SetScale(boneName, scaleX, scaleY); }
        public void SetOffset(string boneName, float offsetX, float offsetY) { helper.SetOffset(boneName, offsetX, offsetY); }
        public void SetBonesToSetupPose() { helper.SetBonesToSetupPose(); }
        public void UpdateWorldTransform() { helper.UpdateWorldTransform(); }

        /// <summary>
        /// 카테고리 슬롯들("이름 (category)")의 색을 바꿉니다.
        /// excludePrefix로 시작하는 슬롯은 빼고, includePrefix가 있으면 그것으로 시작하는 슬롯만 바꿉니다.
        /// </summary>
        public void SetColors(string category, Color color, string excludePrefix = null, string includePrefix = null)
        {
            // Slots belong to a category when their name ends with "(category)". For example,
            // category "hair" matches the slot "back (hair)". Only the suffix is checked, so the
            // category must be the last part of the name.
            var postFix = string.Format("({0})", category);
            var slots = Skeleton.Slots;
            for (var n = 0; n < slots.Count; ++n)
            {
                var name = slots.Items[n].Data.Name;
                if (!name.EndsWith(postFix))
                    continue;
                // The exclude prefix is checked before the include prefix, so a name that starts
                // with both is skipped.
                if (!excludePrefix.IsNullOrEmpty() && name.StartsWith(excludePrefix))
                    continue;
                if (!includePrefix.IsNullOrEmpty() && !name.StartsWith(includePrefix))
                    continue;

                slots.Items[n].SetColor(color);
            }
        }

        /// <summary>
        /// 슬롯을 기본 상태로 되돌립니다. resetColors가 false이면 슬롯 색은 그대로 둡니다.
        /// </summary>
        public void SetSlotsToSetupPose(bool resetColors = true)
        {
            if (resetColors)
            {
                helper.SetSlotsToSetupPose();
                return;
            }

            // Each slot's current RGBA is saved by index before the helper's reset and written
            // back after it. This relies on Skeleton.Slots keeping the same order throughout the
            // call.
            var slots = Skeleton.Slots;
            var colors = new Color[slots.Count];
            for (var n = 0; n < slots.Count; ++n)
                colors[n] = new Color(slots.Items[n].R, slots.Items[n].G, slots.Items[n].B, slots.Items[n].A);

            helper.SetSlotsToSetupPose();

            for (var n = 0; n < slots.Count; ++n)
                slots.Items[n].SetColor(colors[n]);
        }

        /// <summary>
        /// 다음 프레임을 기다리지 않고 현재 상태를 스켈레톤에 바로 반영합니다.
        /// </summary>
        public void UpdateNow()
        {
            // Advances the state by zero time first, then recomputes world transforms through the
            // helper, so the bone positions read afterwards reflect the current state.
            State.Update(0f);
            helper.UpdateWorldTransform();
        }

        public void Cleanup()
        {
            // The null check lets Cleanup be called more than once. After the first call Tr is
            // null.
            if (Tr != null)
                Object.Destroy(Tr.gameObject);
            Tr = null;
        }

        #endregion Public
    }
}
