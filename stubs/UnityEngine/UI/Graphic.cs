// Stand-in for UnityEngine.UI.Graphic / MaskableGraphic: holds colour and material; dirty marks call the registered callbacks, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private readonly List<UnityAction> dirtyVerticesCallbacks = new List<UnityAction>();
        private Material m_Material;
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual Material material { get { return m_Material; } set { m_Material = value; SetMaterialDirty(); } }

        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// Layout and material marks do nothing here; Unity schedules a rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetMaterialDirty() { }

        public virtual void SetVerticesDirty()
        {
            foreach (var callback in dirtyVerticesCallbacks.ToArray())
                callback();
        }

        public void RegisterDirtyVerticesCallback(UnityAction action) { dirtyVerticesCallbacks.Add(action); }
        public void UnregisterDirtyVerticesCallback(UnityAction action) { dirtyVerticesCallbacks.Remove(action); }

        /// <summary>
        /// No pixel snapping here; Unity snaps the rect when the canvas is pixel-perfect.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }

        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }

    public abstract class MaskableGraphic : Graphic { }
}
