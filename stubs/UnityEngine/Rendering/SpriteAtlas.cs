// Stand-in for UnityEngine.U2D.SpriteAtlas: an atlas asset; no packed sprites are loaded headless, so lookups find none.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name) { return null; }
    }
}
