// Stand-in for spine-unity's AttachmentTools (Esoteric Software): SkinUtilities.Clear empties a skin.
namespace Spine.Unity.Modules.AttachmentTools
{
	public static class SkinUtilities
	{
		public static void Clear(this Skin skin)
		{
			skin.Clear();
		}
	}
}
