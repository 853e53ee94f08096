// Stand-in for UnityEngine.UI.Dropdown: holds its options and the chosen index; a change raises onValueChanged.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public readonly DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }

        public int value
        {
            get { return m_Value; }
            set
            {
                int v = m_Options.Count == 0 ? 0 : Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (m_Value == v)
                    return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        /// <summary>
        /// Empty here; in Unity it updates the caption text and image to show the chosen option.
        /// </summary>
        public void RefreshShownValue() { }
    }
}
