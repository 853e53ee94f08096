// Stand-in for spine-unity (Esoteric Software): SkeletonDataAsset, the asset that holds a skeleton's SkeletonData.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		private SkeletonData skeletonData;

		// no exported Spine data is read: the data is empty until filled by whoever builds it
		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (skeletonData == null)
				skeletonData = new SkeletonData { Name = name };
			return skeletonData;
		}
	}
}
