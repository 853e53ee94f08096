/*
 * Extension methods that customize a Spine skeleton by name: they swap slot attachments in from
 * other skins, tint slots, and offset or scale bones relative to their setup pose. Single-name
 * methods look up one slot or bone and log a warning when it is missing. Category methods act on
 * every slot whose name ends in "(category)". All attachment swaps go through SetAttachment, which
 * edits the skeleton's current skin, so that skin must exist before any swap.
 */
using Melvezo;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public static class SkeletonExtMethod
    {
        /// <summary>
        /// Static scratch list reused by every SetAttachment call and cleared before each use.
        /// </summary>
        private static List<Attachment> attachmentsTemp = new List<Attachment>();

        public static void SetSlot(this Skeleton skeleton, string slotName, Skin skin)
        {
            var slot = skeleton.FindSlot(slotName);
            if (slot == null)
            {
                Debug.LogWarning("Slot not found. " + slotName);
                return;
            }

            SetAttachment(skeleton, slot, skin);
        }

        public static void SetColor(this Skeleton skeleton, string slotName, Color color)
        {
            var slot = skeleton.FindSlot(slotName);
            if (slot == null)
            {
                Debug.LogWarning("Slot not found. " + slotName);
                return;
            }

            slot.SetColor(color);
        }

        /// <summary>
        /// For category "high" the suffix is "(high)", so "lips (high)" matches; the match is
        /// case-sensitive and needs no space before the parenthesis.
        /// </summary>
        public static void SetSlots(this Skeleton skeleton, string category, Skin skin)
        {
            var postFix = string.Format("({0})", category);

            var slots = skeleton.Slots;
            for (var n = 0; n < slots.Count; ++n)
            {
                var item = slots.Items[n];
                if (!item.Data.Name.EndsWith(postFix))
                {
                    continue;
                }

                SetAttachment(skeleton, item, skin);
            }
        }

        public static void SetColors(this Skeleton skeleton, string category, Color color)
        {
            var postFix = string.Format("({0})", category);

            var slots = skeleton.Slots;
            for (var n = 0; n < slots.Count; ++n)
            {
                var item = slots.Items[n];
                if (!item.Data.Name.EndsWith(postFix))
                {
                    continue;
                }

                item.SetColor(color);
            }
        }

        /// <summary>
        /// Returns null in two cases: a null or empty name, with no log, and a name the skeleton
        /// data lacks, after an error is logged. A null skin passed on to SetSlot only removes the
        /// slot's entry.
        /// </summary>
        public static Skin GetSkin(this Skeleton skeleton, string skinName)
        {
            if (skinName.IsNullOrEmpty())
            {
                return null;
            }

            var skin = skeleton.Data.FindSkin(skinName);

            if (skin == null)
            {
                Debug.LogErrorFormat("Skin not found. {0}", skinName);
            }

            return skin;
        }

        public static void SetScale(this Skeleton skeleton, string boneName, float scale)
        {
            SetScale(skeleton, boneName, scale, scale);
        }

        /// <summary>
        /// Both factors multiply the setup-pose scale, not the current one, so repeated calls don't
        /// compound: setup scale 1.2 with scaleX 0.5 gives 0.6 every time.
        /// </summary>
        public static void SetScale(this Skeleton skeleton, string boneName, float scaleX, float scaleY)
        {
            var bone = skeleton.FindBone(boneName);
            if (bone == null)
            {
                Debug.LogWarning("Bone not found. " + boneName);
                return;
            }

            bone.ScaleX = bone.Data.ScaleX * scaleX;
            bone.ScaleY = bone.Data.ScaleY * scaleY;
        }

        public static void SetOffset(this Skeleton skeleton, string boneName, float offsetX, float offsetY)
        {
            var bone = skeleton.FindBone(boneName);
            if (bone == null)
            {
                Debug.LogWarning("Bone not found. " + boneName);
                return;
            }

            // The offset is rotated by the bone's current rotation in degrees, so at rotation 90
            // an offset of (1, 0) moves the bone (0, 1) from its setup position.
            var rotatedOffset = Quaternion.Euler(0, 0, bone.Rotation) * new Vector2(offsetX, offsetY);

            bone.X = bone.Data.X + rotatedOffset.x;
            bone.Y = bone.Data.Y + rotatedOffset.y;
        }

        /// <summary>
        /// Removes the current skin's entry keyed by the slot's own name, then copies every
        /// attachment the source skin holds for that slot index. With a null skin, only the removal
        /// happens.
        /// </summary>
        private static void SetAttachment(Skeleton skeleton, Slot slot, Skin skin)
        {
            skeleton.Skin.RemoveAttachment(slot.Data.Index, slot.Data.Name);

            if (skin != null)
            {
                attachmentsTemp.Clear();
                skin.FindAttachmentsForSlot(slot.Data.Index, attachmentsTemp);
                foreach (var attachment in attachmentsTemp)
                {
                    skeleton.Skin.AddAttachment(slot.Data.Index, attachment.Name, attachment);
                }
            }
        }
    }
}
