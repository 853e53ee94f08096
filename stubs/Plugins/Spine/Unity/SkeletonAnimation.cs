// Stand-in for spine-unity (Esoteric Software): SkeletonAnimation, the component that owns a Skeleton and its AnimationState and advances the state every frame by Time.deltaTime.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;

		public Skeleton Skeleton { get; private set; }
		public AnimationState AnimationState { get; private set; }

		public void Initialize(bool overwrite)
		{
			if (Skeleton != null && !overwrite)
				return;
			if (skeletonDataAsset == null)
				return;
			Skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
			AnimationState = new AnimationState();
		}

		public void Awake()
		{
			Initialize(false);
		}

		public void Update()
		{
			Update(Time.deltaTime);
		}

		public void Update(float deltaTime)
		{
			if (AnimationState == null)
				return;
			// Unlike spine-unity, the state is never applied to the skeleton here.
			AnimationState.Update(deltaTime);
			Skeleton.UpdateWorldTransform();
		}

		// nothing is drawn headless
		public void LateUpdate()
		{
		}
	}
}
