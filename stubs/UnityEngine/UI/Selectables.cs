// Stand-in for UnityEngine.UI selectables: Selectable, Button, Toggle, ToggleGroup and Slider with their events; a test clicks by invoking them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        /// <summary>
        /// This is empty here. Unity's Selectable also takes the selection on pointer down and
        /// shows its pressed state.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }

        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// This reacts to any pointer button here; Unity's Button reacts only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.m_Toggles.Remove(this);
                m_Group = value;
                if (value != null && !value.m_Toggles.Contains(this)) value.m_Toggles.Add(this);
                if (value != null && m_IsOn) value.NotifyToggleOn(this);
            }
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            if (!value && m_Group != null && !m_Group.allowSwitchOff && m_Group.m_Toggles.Count(t => t.m_IsOn) == 1) return;
            m_IsOn = value;
            if (value && m_Group != null) m_Group.NotifyToggleOn(this, notify);
            if (notify) onValueChanged.Invoke(value);
        }

        protected override void OnEnable()
        {
            if (m_Group != null && !m_Group.m_Toggles.Contains(this)) m_Group.m_Toggles.Add(this);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> m_Toggles = new List<Toggle>();

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (Toggle other in m_Toggles.ToArray())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false;
                else other.SetIsOnWithoutNotify(false);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] private float m_Value;

        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>
        /// This sets any value as given. Unity's Slider clamps it to minValue and maxValue, and
        /// rounds it when wholeNumbers is set.
        /// </summary>
        private void Set(float input, bool notify)
        {
            if (m_Value == input) return;
            m_Value = input;
            if (notify) onValueChanged.Invoke(input);
        }
    }
}
