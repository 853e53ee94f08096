// Stand-in for spine-unity (Esoteric Software): SkeletonGraphic, the UI counterpart of SkeletonAnimation: owns a Skeleton and its AnimationState and advances the state every frame by Time.deltaTime; nothing is drawn headless.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public class SkeletonGraphic : MaskableGraphic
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

		protected override void Awake()
		{
			base.Awake();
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
	}
}
