// Stand-in for UnityEngine.Sprite: a rectangle of a texture with a pivot; bounds follow from them.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3(rect.width * 0.5f - pivot.x, rect.height * 0.5f - pivot.y, 0f) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture == null ? string.Empty : texture.name,
            };
        }
    }
}
