// Stand-in for the Spine runtime (Esoteric Software): Skeleton, one instance of SkeletonData with its bones, slots, current skin, scale and tint.
namespace Spine
{
	public class Skeleton
	{
		public float ScaleX = 1, ScaleY = 1;
		public float R = 1, G = 1, B = 1, A = 1;

		public Skeleton(SkeletonData data)
		{
			Data = data;
			Bones = new ExposedList<Bone>();
			foreach (var boneData in data.Bones)
			{
				var parent = boneData.Parent == null ? null : Bones.Items[boneData.Parent.Index];
				Bones.Add(new Bone(boneData, this, parent));
			}
			Slots = new ExposedList<Slot>();
			foreach (var slotData in data.Slots)
				Slots.Add(new Slot(slotData, Bones.Items[slotData.BoneData.Index]));
			// A new skeleton's Skin reads as the default skin here, whereas Spine leaves it null
			// and falls back to the default skin only in lookups.
			Skin = data.DefaultSkin;
			SetSlotsToSetupPose();
			UpdateWorldTransform();
		}

		public SkeletonData Data { get; private set; }
		public ExposedList<Bone> Bones { get; private set; }
		public ExposedList<Slot> Slots { get; private set; }
		/// <summary>
		/// Setting Skin here only stores it, and the slots keep their attachments; Spine's setter
		/// also re-attaches them from the new skin.
		/// </summary>
		public Skin Skin { get; set; }

		public Bone FindBone(string boneName)
		{
			for (var i = 0; i < Bones.Count; ++i)
			{
				if (Bones.Items[i].Data.Name == boneName)
					return Bones.Items[i];
			}
			return null;
		}

		public Slot FindSlot(string slotName)
		{
			for (var i = 0; i < Slots.Count; ++i)
			{
				if (Slots.Items[i].Data.Name == slotName)
					return Slots.Items[i];
			}
			return null;
		}

		// the current skin first, then the default skin
		public Attachment GetAttachment(string slotName, string attachmentName)
		{
			var slot = FindSlot(slotName);
			if (slot == null)
				return null;
			var index = slot.Data.Index;
			Attachment attachment = null;
			if (Skin != null)
				attachment = Skin.GetAttachment(index, attachmentName);
			if (attachment == null && Data.DefaultSkin != null)
				attachment = Data.DefaultSkin.GetAttachment(index, attachmentName);
			return attachment;
		}

		public void UpdateWorldTransform()
		{
			for (var i = 0; i < Bones.Count; ++i)
				Bones.Items[i].UpdateWorldTransform();
		}

		public void SetBonesToSetupPose()
		{
			for (var i = 0; i < Bones.Count; ++i)
				Bones.Items[i].SetToSetupPose();
		}

		public void SetSlotsToSetupPose()
		{
			for (var i = 0; i < Slots.Count; ++i)
			{
				var slot = Slots.Items[i];
				slot.R = slot.G = slot.B = slot.A = 1;
				var name = slot.Data.AttachmentName;
				slot.Attachment = name == null ? null : GetAttachment(slot.Data.Name, name);
			}
		}
	}
}
