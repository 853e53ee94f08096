// Stand-in for UnityEngine.UI.Button: onClick holds the listeners; invoking it calls them.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        // readonly: a clone gets its own event, without the original's runtime listeners.
        private readonly ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } }
    }
}
