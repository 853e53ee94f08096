/*
 * Serializable pairing of a body type with a Spine SkeletonDataAsset.
 */
using Spine.Unity;

namespace MT
{
    [System.Serializable]
    public class SpineDataAssetItem
    {
        public BodyType BodyType;

        public SkeletonDataAsset DataAsset;
    }
}
