using TMPro;

namespace Echo.Create.UI
{
    /// <summary>
    /// What a typed parameter value may contain; a custom configuration checks characters itself.
    /// </summary>
    public struct InputFieldConfiguration
    {
        public TMP_InputField.ContentType contentType;
        public TMP_InputField.CharacterValidation charactervalidation;
        public TMP_InputValidator customValidator;

        public bool IsCustom => contentType == TMP_InputField.ContentType.Custom;
    }
}
