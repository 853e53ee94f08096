// Stand-in for UnityEngine.Font: a font asset reference; no glyphs are loaded. Fonts are dynamic (rendered from the font file), like Unity's imported TTFs.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        // The font a Text gets when none is set, as Unity's built-in Arial.
        internal static readonly Font Default = new Font { name = "Arial" };

        public bool dynamic { get { return true; } }
    }
}
