/*
 * Renders one costume item into a RenderTexture through a hidden Spine skeleton of the subclass's
 * body type. Setup creates the skeleton, keeps it inactive and unsaved, caches its mesh components
 * and makes an empty skin. Render clears that skin, applies a jacket's ignored slots, lets the
 * subclass fill the skin, updates the skeleton and draws its mesh into the target. Setup must run
 * before Render.
 */
using Spine;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Model;
using MT.Common;

namespace MT
{
    public abstract class CostumeThumbnailRenderer : ResettableEntity
    {
        /// <summary>
        /// Chosen by each subclass; decides which skeleton Setup asks the spine module to create.
        /// </summary>
        public abstract BodyType BodyType { get; }

        [Injection]
        private SpineModule spineModule;

        protected SpineSkeleton SpineSkel { get; private set; } = null;
        protected MeshFilter MeshFilter { get; private set; } = null;
        protected MeshRenderer MeshRenderer { get; private set; } = null;

        protected override bool OnSetup()
        {
            SpineSkel = spineModule.CreateSkeleton(BodyType, SpineSkeletonType.Animation);
            SpineSkel.Tr.SetActive(false);
            // DontSave goes on the root and, recursively, every child object of the skeleton.
            SetHideFlags(SpineSkel.Tr.gameObject, HideFlags.DontSave);

            MeshFilter = SpineSkel.Tr.GetComponent<MeshFilter>();
            MeshRenderer = SpineSkel.Tr.GetComponent<MeshRenderer>();

            SpineSkel.NewSkin("Skin");

            return true;
        }

        protected override void OnCleanup()
        {
            MeshFilter = null;
            MeshRenderer = null;
            SpineSkel.Cleanup();
        }

        /// <summary>
        /// Depth-first: sets the flags on the object itself, then recurses into each child.
        /// </summary>
        private void SetHideFlags(GameObject go, HideFlags flags)
        {
            go.hideFlags = flags;

            var tr = go.transform;
            for (var i = 0; i < tr.childCount; ++i)
            {
                SetHideFlags(tr.GetChild(i).gameObject, flags);
            }
        }

        public bool Render(RenderTexture rt, CostumeItem item)
        {
            // Clears the previous item's attachments so parts from an earlier thumbnail do not
            // carry over.
            SpineSkel.ClearSkin();

            // 점퍼(한벌옷)이면 무시해야 될 슬롯이 있는지 지정
            if (item.ItemType == CostumeItemType.Jacket)
            {
                var targetRow = GameDB.CharacterPartsTable.IdMap[item.CostumeId];

                CharacterParts.ApplyIgnoreSlots(SpineSkel, targetRow.Specialty);
            }

            // When the subclass returns false, RenderNow is never called and the texture is left
            // as it was.
            if (false == Render(item))
            {
                return false;
            }

            // Active only around UpdateNow, so the skeleton stays hidden between thumbnails.
            SpineSkel.Tr.SetActive(true);
            SpineSkel.UpdateNow();
            SpineSkel.Tr.SetActive(false);

            RenderTextureHelper.RenderNow(rt, MeshFilter, MeshRenderer);

            return true;
        }

        protected abstract bool Render(CostumeItem item);
    }
}
