/*
 * Keeps one SkeletonDataAsset per BodyType and builds a skeleton on a new GameObject around it,
 * either a UI SkeletonGraphic or a mesh-rendered SkeletonAnimation. CreateSkeleton and
 * FindAnimation both get their asset through FindDataAsset. The first request for a body type
 * loads the asset from Resources, and later requests reuse the cached entry. OnUnregistering
 * clears the cache.
 */
using System.Collections.Generic;
using Melvezo;
using Spine.Unity;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 체형별 스파인 데이터를 읽어 두고 스켈레톤을 만들어 줍니다.
    /// </summary>
    public class SpineModule : Module
    {
        /// <summary>
        /// {0} is filled with the BodyType's ToString(), so each body type maps to exactly one
        /// resource path.
        /// </summary>
        private const string DATA_ASSET_PATH = "Spine/{0}_SkeletonData";

        /// <summary>
        /// Searched linearly. It holds at most one entry per body type, because FindDataAsset adds
        /// an entry only after the lookup fails.
        /// </summary>
        private readonly List<SpineDataAssetItem> dataAssets = new List<SpineDataAssetItem>();

        public override void OnUnregistering()
        {
            dataAssets.Clear();
        }

        public SpineSkeleton CreateSkeleton(BodyType bodyType, SpineSkeletonType skeletonType)
        {
            var dataAsset = FindDataAsset(bodyType);
            // The GameObject is named after the body type and is owned by the returned wrapper;
            // SpineSkeleton.Cleanup destroys it.
            var go = new GameObject(bodyType.ToString());

            // The Graphic path adds a Canvas, which SpineSkeletonGraphic reads for its sorting
            // order. The data asset must be assigned before Initialize(true) builds the skeleton.
            if (skeletonType == SpineSkeletonType.Graphic)
            {
                var graphic = go.AddComponent<SkeletonGraphic>();
                go.AddComponent<Canvas>();
                graphic.skeletonDataAsset = dataAsset;
                graphic.Initialize(true);
                return new SpineSkeletonGraphic(go.transform, graphic.Skeleton, graphic.AnimationState);
            }

            // The Renderer added here is what SpineSkeleton.SortingOrder reads and writes.
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            var animation = go.AddComponent<SkeletonAnimation>();
            animation.skeletonDataAsset = dataAsset;
            animation.Initialize(true);
            return new SpineSkeleton(go.transform, animation.Skeleton, animation.AnimationState);
        }

        /// <summary>
        /// 체형의 애니메이션을 찾습니다. 없으면 null
        /// </summary>
        public Spine.Animation FindAnimation(BodyType bodyType, string animationName)
        {
            return FindDataAsset(bodyType).GetSkeletonData(true).FindAnimation(animationName);
        }

        private SkeletonDataAsset FindDataAsset(BodyType bodyType)
        {
            var item = dataAssets.Find(x => x.BodyType == bodyType);
            if (item != null)
                return item.DataAsset;

            var dataAsset = Resources.Load<SkeletonDataAsset>(string.Format(DATA_ASSET_PATH, bodyType));
            // A missing resource is replaced by an empty asset named after the body type. That
            // asset is cached like a real one, so the warning is logged only once per body type.
            if (dataAsset == null)
            {
                Debug.LogWarning("스파인 데이터가 없습니다. bodyType = " + bodyType);
                dataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
                dataAsset.name = bodyType.ToString();
            }

            dataAssets.Add(new SpineDataAssetItem { BodyType = bodyType, DataAsset = dataAsset });
            return dataAsset;
        }
    }
}
