// Stand-in for the Spine runtime (Esoteric Software): Attachment, a named image/mesh a slot can show.
namespace Spine
{
	public class Attachment
	{
		/// <summary>
		/// Name is never set in this stub, so it is always null; Spine's Attachment takes its name
		/// in the constructor.
		/// </summary>
		public string Name { get; private set; }
	}
}
