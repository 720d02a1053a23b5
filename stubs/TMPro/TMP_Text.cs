// Stand-in for TextMeshPro: text components, font assets and the input field with its events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        public TMP_FontAsset font;
        public FontStyles fontStyle;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IDeselectHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public enum ContentType { Standard, IntegerNumber, DecimalNumber, Custom }

        public enum CharacterValidation { None, Integer, Decimal }

        public Graphic placeholder;
        public TMP_Text textComponent;
        public ContentType contentType;
        public CharacterValidation characterValidation;
        public TMP_InputValidator inputValidator;
        [SerializeField] private string m_Text = string.Empty;

        public string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>True while the field has the keyboard focus (it gets it when activated).</summary>
        public bool isFocused { get; private set; }

        public void ActivateInputField() => isFocused = interactable;

        /// <summary>The selection moved elsewhere: the field loses the keyboard focus.</summary>
        public void OnDeselect(BaseEventData eventData) => isFocused = false;


        public void MoveTextEnd(bool shift) { }

        public void SetTextWithoutNotify(string value)
        {
            m_Text = value ?? string.Empty;
            if (textComponent != null) textComponent.text = m_Text;
        }
    }

    /// <summary>A custom check of typed characters; the stand-in field keeps it without typing.</summary>
    public abstract class TMP_InputValidator : ScriptableObject { }
}
