// Stand-in for UnityEngine.UI.RawImage: holds the texture set on it.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; SetMaterialDirty(); } }
    }
}
