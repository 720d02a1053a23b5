// Stand-in for TextMeshPro's dropdown: options, the chosen value with its caption, and the change event.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text) => this.text = text;
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        public TMP_Text captionText;
        public List<OptionData> options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        /// <summary>As in TMP: an unchanged value or an empty list changes nothing, and the value is kept within the options.</summary>
        private void Set(int input, bool notify)
        {
            if (input == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_Value);
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string text in texts) options.Add(new OptionData(text));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text : string.Empty;
        }
    }
}
