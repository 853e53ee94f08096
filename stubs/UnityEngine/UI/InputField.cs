// Stand-in for UnityEngine.UI.InputField: text holds its value; a change raises onValueChanged (no keyboard headless, so editing never ends by itself).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber }

        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = string.Empty;

        public readonly OnChangeEvent onValueChanged = new OnChangeEvent();
        public readonly SubmitEvent onEndEdit = new SubmitEvent();

        public ContentType contentType { get; set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                    return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
