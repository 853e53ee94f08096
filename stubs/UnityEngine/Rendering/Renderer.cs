// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer, TrailRenderer and MeshFilter: hold materials, sorting and sprite; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private readonly MaterialProperties block = new MaterialProperties();
        private Material[] sharedMats = new Material[0];
        private bool ownMaterials;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get { return sharedMats.Length == 0 ? null : sharedMats[0]; }
            set { sharedMats = value == null ? new Material[0] : new[] { value }; ownMaterials = false; }
        }

        public Material[] sharedMaterials { get { return (Material[])sharedMats.Clone(); } set { sharedMats = (Material[])value.Clone(); ownMaterials = false; } }

        // The first read gives this renderer its own copies of the shared materials, as Unity does.
        public Material[] materials
        {
            get
            {
                if (!ownMaterials)
                {
                    sharedMats = System.Array.ConvertAll(sharedMats, m => m == null ? null : new Material(m));
                    ownMaterials = true;
                }
                return (Material[])sharedMats.Clone();
            }
        }

        /// <summary>
        /// A plain renderer's bounds here are a zero-size box at its position; Unity's enclose the
        /// drawn geometry.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.Clear();
            if (properties != null)
                block.CopyFrom(properties.props);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.props.Clear();
            dest.props.CopyFrom(block);
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                    return base.bounds;
                var local = sprite.bounds;
                var scale = transform.lossyScale;
                var size = Vector3.Scale(local.size, scale);
                var center = transform.position + Vector3.Scale(local.center, scale);
                // Rotation and flips are not applied here, whereas Unity's bounds enclose the
                // rotated sprite.
                return new Bounds(center, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
            }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
