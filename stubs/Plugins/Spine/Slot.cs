// Stand-in for the Spine runtime (Esoteric Software): SlotData (setup) and Slot (a skeleton's slot: its bone, shown attachment and tint).
using UnityEngine;

namespace Spine
{
	public class SlotData
	{
		public int Index { get; private set; }
		public string Name { get; private set; }
		public BoneData BoneData { get; private set; }
		public string AttachmentName;
	}

	public class Slot
	{
		public float R = 1, G = 1, B = 1, A = 1;

		/// <summary>
		/// The setup attachment is not applied in this stub, unlike Spine.
		/// </summary>
		internal Slot(SlotData data, Bone bone)
		{
			Data = data;
			Bone = bone;
		}

		public SlotData Data { get; private set; }
		public Bone Bone { get; private set; }
		public Attachment Attachment { get; set; }

		public void SetColor(Color color)
		{
			R = color.r;
			G = color.g;
			B = color.b;
			A = color.a;
		}
	}
}
