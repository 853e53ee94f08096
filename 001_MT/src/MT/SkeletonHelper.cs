/*
 * Instance wrapper around one Spine Skeleton with the same slot, color, skin and bone helpers as
 * the extension methods, plus an IgnoreSlots set. SetSlot and SetSlots skip any slot named in that
 * set; SetColor and SetColors do not. NewSkin, ClearSkin and ResetSkin each empty IgnoreSlots.
 * Ignore entries therefore have to be added after the skin is chosen and before parts are
 * assigned.
 */
using Melvezo;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public class SkeletonHelper
    {
        #region Field and Property

        /// <summary>
        /// Static, so every helper instance shares this scratch list; it is cleared before each
        /// use.
        /// </summary>
        private static List<Attachment> attachmentsTemp = new List<Attachment>();

        #endregion Field and Property

        #region Public

        public SkeletonHelper(Skeleton skeleton)
        {
            Skeleton = skeleton;
            IgnoreSlots = new HashSet<string>();
        }

        public Skeleton Skeleton { get; private set; }
        /// <summary>
        /// Full slot names, matched exactly, that attachment swaps leave untouched until the next
        /// skin change.
        /// </summary>
        public HashSet<string> IgnoreSlots { get; private set; }

        /// <summary>
        /// Assigns a new empty skin; the previous Skin object itself is left as it was.
        /// </summary>
        public void NewSkin(string skinName)
        {
            Skeleton.Skin = new Skin(skinName);
            IgnoreSlots.Clear();
        }

        public void ClearSkin()
        {
            // Empties the existing Skin object in place, so any other holder of that same object
            // sees it emptied too.
            Spine.Unity.Modules.AttachmentTools.SkinUtilities.Clear(Skeleton.Skin);
            IgnoreSlots.Clear();
        }

        public void ResetSkin()
        {
            // Swaps then edit a clone instead of the skeleton data's shared DefaultSkin.
            Skeleton.Skin = Spine.Unity.Modules.AttachmentTools.SkinUtilities.GetClone(Skeleton.Data.DefaultSkin);
            IgnoreSlots.Clear();
        }

        public Slot FindSlot(string slotName)
        {
            return Skeleton.FindSlot(slotName);
        }

        public Bone FindBone(string boneName)
        {
            return Skeleton.FindBone(boneName);
        }

        public void UpdateWorldTransform()
        {
            Skeleton.UpdateWorldTransform();
        }

        public void SetSlotsToSetupPose()
        {
            Skeleton.SetSlotsToSetupPose();
        }

        public void SetBonesToSetupPose()
        {
            Skeleton.SetBonesToSetupPose();
        }

        public void SetSlot(string slotName, Skin skin)
        {
            // The ignore check runs before the lookup, so an ignored name that doesn't exist logs
            // no warning.
            if (IgnoreSlots != null && IgnoreSlots.Contains(slotName))
            {
                return;
            }

            var slot = Skeleton.FindSlot(slotName);
            if (slot == null)
            {
                Debug.LogWarning("Slot not found. " + slotName);
                return;
            }

            SetAttachment(Skeleton, slot, skin);
        }

        public void SetColor(string slotName, Color color)
        {
            var slot = Skeleton.FindSlot(slotName);
            if (slot == null)
            {
                Debug.LogWarning("Slot not found. " + slotName);
                return;
            }

            slot.SetColor(color);
        }

        public void SetSlots(string category, Skin skin)
        {
            var postFix = string.Format("({0})", category);

            var slots = Skeleton.Slots;
            for (var n = 0; n < slots.Count; ++n)
            {
                var item = slots.Items[n];
                if (!item.Data.Name.EndsWith(postFix))
                {
                    continue;
                }

                // Ignores are matched on the full slot name, so category "high" still skips "lips
                // (high)" if that exact name is ignored.
                if (IgnoreSlots != null && IgnoreSlots.Contains(item.Data.Name))
                {
                    continue;
                }

                SetAttachment(Skeleton, item, skin);
            }
        }

        public void SetColors(string category, Color color)
        {
            var postFix = string.Format("({0})", category);

            var slots = Skeleton.Slots;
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

        public Skin GetSkin(string skinName)
        {
            // Null or empty names return null silently. Unknown names log an error and also return
            // null, which SetSlot then treats as remove-only.
            if (skinName.IsNullOrEmpty())
            {
                return null;
            }

            var skin = Skeleton.Data.FindSkin(skinName);

            if (skin == null)
            {
                Debug.LogErrorFormat("Skin not found. {0}", skinName);
            }

            return skin;
        }

        public void SetScale(string boneName, float scale)
        {
            SetScale(boneName, scale, scale);
        }

        /// <summary>
        /// Both factors multiply the setup-pose scale, so calls don't compound: setup 1.2 times
        /// scaleX 0.5 always gives 0.6.
        /// </summary>
        public void SetScale(string boneName, float scaleX, float scaleY)
        {
            var bone = Skeleton.FindBone(boneName);
            if (bone == null)
            {
                Debug.LogWarning("Bone not found. " + boneName);
                return;
            }

            bone.ScaleX = bone.Data.ScaleX * scaleX;
            bone.ScaleY = bone.Data.ScaleY * scaleY;
        }

        public void SetOffset(string boneName, float offsetX, float offsetY)
        {
            var bone = Skeleton.FindBone(boneName);
            if (bone == null)
            {
                Debug.LogWarning("Bone not found. " + boneName);
                return;
            }

            // Rotating by the bone's current rotation in degrees means rotation 90 turns offset
            // (1, 0) into a move of (0, 1) from the setup position.
            var rotatedOffset = Quaternion.Euler(0, 0, bone.Rotation) * new Vector2(offsetX, offsetY);

            bone.X = bone.Data.X + rotatedOffset.x;
            bone.Y = bone.Data.Y + rotatedOffset.y;
        }

        /// <summary>
        /// Deletes the current skin's entry named after the slot, then copies in every attachment
        /// the source skin has for that slot index. A null skin only deletes. The current skin must
        /// exist.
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

        #endregion Public
    }
}
