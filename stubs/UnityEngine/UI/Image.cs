// Stand-in for UnityEngine.UI.Image: holds the sprite and fill settings set on it.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        /// <summary>
        /// Unity also has vertical and radial fill methods.
        /// </summary>
        public enum FillMethod { Horizontal }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool preserveAspect { get; set; }
    }
}
