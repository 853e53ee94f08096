// Stand-in for UnityEngine.UI.ScrollRect: holds viewport and the normalized position; a change raises onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Viewport;
        private Vector2 m_NormalizedPosition;
        private readonly ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            // Unlike Unity, which moves the content, clamps, and raises onValueChanged during its
            // late update, this stub only stores the value and raises the event at once.
            set
            {
                if (m_NormalizedPosition == value)
                    return;
                m_NormalizedPosition = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        }
    }
}
