// Stand-in for the Spine runtime (Esoteric Software): Skin, a set of attachments keyed by slot index and attachment name.
using System.Collections.Generic;

namespace Spine
{
	public class Skin
	{
		private readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();

		public Skin(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>
		/// This stub stores a null attachment, while Spine throws ArgumentNullException for one.
		/// </summary>
		public void AddAttachment(int slotIndex, string name, Attachment attachment)
		{
			attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
		}

		public void RemoveAttachment(int slotIndex, string name)
		{
			attachments.Remove(new KeyValuePair<int, string>(slotIndex, name));
		}

		public Attachment GetAttachment(int slotIndex, string name)
		{
			Attachment attachment;
			attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out attachment);
			return attachment;
		}

		public void FindAttachmentsForSlot(int slotIndex, List<Attachment> found)
		{
			foreach (var entry in attachments)
			{
				if (entry.Key.Key == slotIndex)
					found.Add(entry.Value);
			}
		}

		internal Skin Clone()
		{
			var clone = new Skin(Name);
			foreach (var entry in attachments)
				clone.attachments[entry.Key] = entry.Value;
			return clone;
		}

		internal void Clear()
		{
			attachments.Clear();
		}
	}
}
