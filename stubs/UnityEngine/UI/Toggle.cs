// Stand-in for UnityEngine.UI.Toggle: isOn holds its value; a change raises onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;

        public readonly ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                // Unity also updates the checkmark and toggle group here; this stub does not.
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
