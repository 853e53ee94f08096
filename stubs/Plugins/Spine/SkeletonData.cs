// Stand-in for the Spine runtime (Esoteric Software): SkeletonData, the setup data of a skeleton (bones, slots, skins, animations) shared by its instances.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		public string Name;
		public List<BoneData> Bones = new List<BoneData>();
		public List<SlotData> Slots = new List<SlotData>();
		public List<Skin> Skins = new List<Skin>();
		public List<Animation> Animations = new List<Animation>();
		public Skin DefaultSkin;

		public Skin FindSkin(string skinName)
		{
			// A null name gives null in this stub; Spine throws.
			return Skins.Find(skin => skin.Name == skinName);
		}

		public Animation FindAnimation(string animationName)
		{
			return Animations.Find(animation => animation.Name == animationName);
		}
	}
}
