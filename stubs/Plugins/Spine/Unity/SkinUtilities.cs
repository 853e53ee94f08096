// Stand-in for spine-unity's AttachmentTools (Esoteric Software): SkinUtilities.Clear empties a skin, GetClone copies one.
namespace Spine.Unity.Modules.AttachmentTools
{
	public static class SkinUtilities
	{
		public static void Clear(this Skin skin)
		{
			skin.Clear();
		}

		public static Skin GetClone(this Skin original)
		{
			return original.Clone();
		}
	}
}
