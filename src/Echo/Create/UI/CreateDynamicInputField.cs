using Echo.Scenario;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// This script controls the behavior of input fields that have multiple configurations, such as:
// - Input field
// - Dropdown
// - Wildcard
// - Key value pair

namespace Echo.Create.UI
{
    /// <summary>
    /// Options that decide whether the field can be edited.
    /// </summary>
    public struct DynamicInputFieldOptions
    {
        public bool configurable;

        public static DynamicInputFieldOptions Configurable
        {
            get
            {
                return new DynamicInputFieldOptions
                {
                    configurable = true
                };
            }
        }

        /// <summary>
        /// Takes configurability from the parameter data itself.
        /// </summary>
        public static DynamicInputFieldOptions ForParameter(ParameterData data)
        {
            return new DynamicInputFieldOptions
            {
                configurable = ParameterUtility.GetConfigurable(data)
            };
        }
    }

    /// <summary>
    /// Shows either a text input or a dropdown for one parameter, converting between displayed text
    /// and the stored value for wildcard and key-value modes.
    /// </summary>
    public class CreateDynamicInputField : MonoBehaviour
    {
        /// <summary>
        /// Fires when the wildcard configuration is changed.
        /// </summary>
        public event Action<ParameterInputFieldType> WildcardConfigurationChanged;

        /// <summary>
        /// Fires when the media browser button is pressed.
        /// </summary>
        public event Action MediaBrowserButtonPressed;

        [Header("Entry Type Objects")]
        [SerializeField]
        private TMP_InputField _entryTypeInputField;
        [SerializeField]
        private TMP_Dropdown _entryTypeDropdown;
        [SerializeField]
        private GameObject _wildcardToggleIcon;

        [Header("Wildcard Options")]
        [SerializeField]
        private Toggle _wildcardToggle;

        [Header("Media Browser")]
        [SerializeField]
        private Button _mediaBrowserButton;

        [Header("Events")]
        [SerializeField]
        private UnityEvent<string> _valueChanged;

        private TMP_Text _inputFieldPlaceholder;

        // Determines which input field type to use. An input field type is either a TMP_InputField or
        // a TMP_Dropdown.
        private ParameterInputFieldType _baseInputFieldType;
        // The default data of the "Edit View" selection entry.
        private ParameterData _defaultParameterData;
        // The ParameterDataType of the "Edit View" entry.
        private ParameterDataType _parameterDataType;

        // Determines if this input field uses wildcard configuration (can be toggled).
        private bool _usesWildcardConfiguration;
        // Determines which input configuration to show when in wildcard mode.
        private ParameterInputFieldType _wildCardConfiguration;
        // Determines if this input field uses key value pair configuration.
        private bool _usesKeyValuePairConfiguration;
        // Determines if this input field uses a media browser configuration.
        private bool _usesMediaBrowserConfiguration;

        private void Awake()
        {
            _inputFieldPlaceholder = _entryTypeInputField.placeholder.GetComponent<TMP_Text>();
        }

        private void OnEnable()
        {
            _entryTypeInputField.onValueChanged.AddListener(OnInputFieldValueChanged);
            _entryTypeDropdown.onValueChanged.AddListener(OnDropdownValueChanged);
            _mediaBrowserButton.onClick.AddListener(OnMediaBrowserButtonPressed);
        }

        private void OnDisable()
        {
            _entryTypeInputField.onValueChanged.RemoveListener(OnInputFieldValueChanged);
            _entryTypeDropdown.onValueChanged.RemoveListener(OnDropdownValueChanged);
            _mediaBrowserButton.onClick.RemoveListener(OnMediaBrowserButtonPressed);
        }

        /// <summary>
        /// This method initializes the input field with the default data and sets the input field
        /// to be uneditable.
        /// </summary>
        /// <param name="defaultData">
        /// The default parameter data of the "Edit View" selection entry (i.e. DialogueChoiceNode,
        /// DialogueNode, etc.).
        /// </param>
        /// <param name="dataType">
        /// The expected ParameterDataType of this "Edit View" entry.
        /// </param>
        public void Initialize(ParameterData defaultData, ParameterDataType dataType)
        {
            Initialize(defaultData, dataType, DynamicInputFieldOptions.ForParameter(defaultData));
        }

        /// <summary>
        /// The flags must be set before SetInputConfiguration, which reads them to show the toggle
        /// and media button and to pick the field type.
        /// </summary>
        public void Initialize(ParameterData defaultData, ParameterDataType dataType, DynamicInputFieldOptions options)
        {
            _defaultParameterData = defaultData;
            _parameterDataType = dataType;
            _usesWildcardConfiguration = ParameterUtility.UsesWildcardConfiguration(defaultData);
            _usesKeyValuePairConfiguration = ParameterUtility.UsesKeyValuePairConfiguration(defaultData);
            _usesMediaBrowserConfiguration = ParameterUtility.GetUsesMediaBrowser(defaultData);

            SetInputConfiguration(defaultData, dataType, options);
            // Runs after the base field type is chosen, since the initial state depends on it.
            SetInitialState(defaultData, dataType);
        }

        public void SetText(string text)
        {
            switch (_baseInputFieldType)
            {
                case ParameterInputFieldType.MANUAL:
                    if (_usesWildcardConfiguration)
                    {
                        SetTextForWildcardConfiguration(text);
                    }
                    else if (_usesKeyValuePairConfiguration)
                    {
                        SetTextForKeyValuePairConfiguration(text);
                    }
                    else
                    {
                        _entryTypeInputField.text = text;
                    }
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    SetDropdownValue(text);
                    break;
            }
        }

        public void SetTextWithoutNotify(string text)
        {
            switch (_baseInputFieldType)
            {
                case ParameterInputFieldType.MANUAL:
                    if (_usesWildcardConfiguration)
                    {
                        SetTextWithoutNotifyForWildcardConfiguration(text);
                    }
                    else if (_usesKeyValuePairConfiguration)
                    {
                        SetTextWithoutNotifyForKeyValuePairConfiguration(text);
                    }
                    else
                    {
                        _entryTypeInputField.SetTextWithoutNotify(text);
                        // This inner break leaves the switch the same way as the break that
                        // follows it.
                        break;
                    }
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    SetDropdownValueWithoutNotify(text);
                    break;
            }
        }

        private void SetDropdownValueWithoutNotify(string text)
        {
            // FindIndex returns -1 when no option matches, and that index is passed to the
            // dropdown unchanged.
            int index = _entryTypeDropdown.options.FindIndex(option => option.text == text);
            _entryTypeDropdown.SetValueWithoutNotify(index);
        }

        #region Setup Input Configuration
        private void SetInputConfiguration(ParameterData data, ParameterDataType dataType, DynamicInputFieldOptions options)
        {
            SetActivateStateOfWildcardToggle();
            SetActiveStateOfMediaBrowserButton();
            DetermineInputFieldType(data, dataType);
            DetermineConfigurability(options);
        }

        public void OnMediaBrowserExited()
        {
            // Only media-browser dropdowns need a rebuild; other fields return unchanged.
            if (!(_baseInputFieldType == ParameterInputFieldType.DROPDOWN && _usesMediaBrowserConfiguration))
            {
                return;
            }

            int originalIndex = _entryTypeDropdown.value;
            // The selection is remembered by text, not index, because the list is rebuilt and
            // uploaded files may have moved or changed.
            string originalText = _entryTypeDropdown.options[originalIndex].text;

            _entryTypeDropdown.ClearOptions();
            // Enum values come before file names, matching the order used by SetDropdownOptions.
            AddDropdownOptionsUsingEnumValues(_defaultParameterData);
            AddDropdownOptionsUsingMediaUsageType(_defaultParameterData);
            SetDropdownValueWithoutNotify(originalText);
            // The options were added without a refresh, and an unchanged value does not redraw.
            _entryTypeDropdown.RefreshShownValue();
        }

        #endregion

        #region Initialize Values

        /// <summary>
        /// Sets up the initial state of the input field based on the base input field type.
        /// </summary>
        /// <param name="data">The default parameter data of the selection entry.</param>
        /// <param name="dataType">The expected return value type.</param>
        private void SetInitialState(ParameterData data, ParameterDataType dataType)
        {
            switch (_baseInputFieldType)
            {
                case ParameterInputFieldType.MANUAL:
                    if (_usesWildcardConfiguration)
                    {
                        // Manual fields with wildcard or key-value modes still start by showing
                        // the dropdown.
                        SetupInitialWildcardState(data, dataType);
                    }
                    else if (_usesKeyValuePairConfiguration)
                    {
                        SetupInitialKeyValuePairState(data);
                    }
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    SetDropdownOptions(data);
                    break;
            }
        }
        #endregion

        #region Setup Input Configuration Types
        /// <summary>
        /// Sets up the initial wildcard configuration state.
        /// </summary>
        /// <param name="defaultData">The default parameter data of the "Edit View" entry.</param>
        /// <param name="dataType">The expected return value type.</param>
        private void SetupInitialWildcardState(ParameterData defaultData, ParameterDataType dataType)
        {
            _entryTypeDropdown.gameObject.SetActive(true);
            _entryTypeInputField.gameObject.SetActive(false);
            // Wildcard mode starts on the dropdown configuration, matching the dropdown shown
            // above.
            _wildCardConfiguration = ParameterInputFieldType.DROPDOWN;
            _entryTypeDropdown.ClearOptions();

            // Add wildcard options to dropdown
            var options = new List<string>(ParameterUtility.GetWildcardDropdownOptions(defaultData, dataType));
            _entryTypeDropdown.AddOptions(options);
        }

        private void SetupInitialKeyValuePairState(ParameterData defaultData)
        {
            _entryTypeDropdown.gameObject.SetActive(true);
            _entryTypeInputField.gameObject.SetActive(false);
            _entryTypeDropdown.ClearOptions();
            var options = new List<string>(ParameterUtility.GetKeyValuePairDropdownOptions(defaultData));
            _entryTypeDropdown.AddOptions(options);
        }

        /// <summary>
        /// This sets the dropdown value based on the corresponding dropdown option text.
        /// </summary>
        /// <param name="text">The corresponding dropdown option text.</param>
        private void SetDropdownValue(string text)
        {
            int index = _entryTypeDropdown.options.FindIndex(option => option.text == text);
            _entryTypeDropdown.value = index;
        }

        /// <summary>
        /// Populate the entry type dropdown with options.
        /// Normally, the wildcard options are populated before other types.
        /// </summary>
        /// <param name="defaultData">The default data of the current "Edit View" entry.</param>
        private void SetDropdownOptions(ParameterData defaultData)
        {
            _entryTypeDropdown.ClearOptions();

            // Media fields list enum values then uploaded file names; other dropdowns list
            // wildcards then enum values.
            if (_usesMediaBrowserConfiguration)
            {
                AddDropdownOptionsUsingEnumValues(defaultData);
                AddDropdownOptionsUsingMediaUsageType(defaultData);
            }
            else
            {
                AddDropdownOptionsUsingWildcards(defaultData);
                AddDropdownOptionsUsingEnumValues(defaultData);
            }
        }

        private void AddDropdownOptionsUsingMediaUsageType(ParameterData defaultData)
        {
            void SetDropdownOptionsUsingFileNames(string[] fileNames)
            {
                foreach (string fileName in fileNames)
                {
                    // Options are added straight to the options list, so the shown value isn't
                    // refreshed here.
                    _entryTypeDropdown.options.Add(new TMP_Dropdown.OptionData(fileName));
                }
            }
            
            ParameterMediaUsage mediaUsage = ParameterUtility.GetMediaUsage(defaultData);

            switch (mediaUsage)
            {
                case ParameterMediaUsage.IMAGE:
                    string[] imageFileNames = EchoCreate.images.GetCachedFileNames(ImageType.UserUploadedImage);
                    SetDropdownOptionsUsingFileNames(imageFileNames);
                    break;
                case ParameterMediaUsage.VIDEO:
                    string[] videoFileNames = EchoCreate.videos.GetCachedFileNames(VideoType.UserUploadedVideo);
                    SetDropdownOptionsUsingFileNames(videoFileNames);
                    break;
            }
        }

        /// <summary>
        /// Add "wildcard" options to the entry type dropdown.
        /// </summary>
        /// <param name="defaultData">The default data of the current "Edit View" entry.</param>
        private void AddDropdownOptionsUsingWildcards(ParameterData defaultData)
        {
            if (defaultData.fields.TryGetValue("wildcards", out JToken tokens))
            {
                // Assumes "wildcards" is a JSON object; only the property values are shown, not
                // the keys.
                foreach (JProperty propertyToken in ((JObject)tokens).Properties())
                {
                    string actual = propertyToken.Value.Value<string>();
                    _entryTypeDropdown.options.Add(new TMP_Dropdown.OptionData(actual));
                }
            }
        }

        /// <summary>
        /// Add enum options to the entry type dropdown.
        /// </summary>
        /// <param name="defaultData">The default data of the current "Edit View" entry.</param>
        private void AddDropdownOptionsUsingEnumValues(ParameterData defaultData)
        {
            if (!defaultData.fields.TryGetValue("enumvalues", out JToken tokens))
            {
                return;
            }

            // Assumes "enumvalues" is a JSON array of string values.
            foreach (JToken jToken in (JArray)tokens)
            {
                string value = ((JValue)jToken).Value<string>();
                _entryTypeDropdown.options.Add(new TMP_Dropdown.OptionData(value));
            }
        }

        public void SetupInitialValue(string value)
        {
            void SetDropdownValue()
            {
                int index = _entryTypeDropdown.options.FindIndex(option => option.text == value);
                _entryTypeDropdown.SetValueWithoutNotify(index);
                // SetValueWithoutNotify alone does not refresh the caption, so it is redrawn here.
                _entryTypeDropdown.RefreshShownValue();
            }
            
            switch (_baseInputFieldType)
            {
                case ParameterInputFieldType.MANUAL:
                    // For manual fields the value appears as placeholder text, not as the field
                    // text.
                    _inputFieldPlaceholder.text = value;

                    if (_usesWildcardConfiguration || _usesKeyValuePairConfiguration)
                    {
                        // The dropdown lists display texts, so the stored value is converted first.
                        value = _usesWildcardConfiguration
                            ? CreateInputUtility.ConvertActualValueToWildcardText(_defaultParameterData, _parameterDataType, value)
                            : CreateInputUtility.ConvertActualValueToKeyValuePairText(_defaultParameterData, value);
                        SetDropdownValue();
                    }
                    
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    SetDropdownValue();
                    break;
            }
        }
        #endregion

        #region Setup Input Field Type
        /// <summary>
        /// Depending on the given return value type, set the input field type and input validator.
        /// </summary>
        /// <param name="defaultData">The default parameter data of the "Edit View" entry.</param>
        /// <param name="dataType">The expected return value type.</param>
        private void DetermineInputFieldType(ParameterData defaultData, ParameterDataType dataType)
        {
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    SetManualInputFieldType();
                    break;
                case ParameterDataType.INT:
                    SetManualInputFieldType();
                    break;
                case ParameterDataType.BOOLEAN:
                    DetermineDropdownInputFieldTypeForBoolOrString();
                    break;
                case ParameterDataType.STRING:
                    DetermineDropdownInputFieldTypeForBoolOrString();
                    break;
            }

            void DetermineDropdownInputFieldTypeForBoolOrString()
            {
                // Strings and booleans use a dropdown only if they have enum values or use the
                // media browser; otherwise they are typed.
                if (ParameterUtility.UsesEnumValues(defaultData) || _usesMediaBrowserConfiguration)
                {
                    SetInputFieldType(ParameterInputFieldType.DROPDOWN);
                }
                else
                {
                    SetManualInputFieldType();
                }
            }
        }

        /// <summary>
        /// Sets the manual input field type configuration.
        /// </summary>
        private void SetManualInputFieldType()
        {
            SetInputFieldType(ParameterInputFieldType.MANUAL);

            InputFieldConfiguration inputFieldConfiguration =
                CreateInputUtility.GetInputFieldConfiguration(_parameterDataType);

            _entryTypeInputField.contentType = inputFieldConfiguration.contentType;

            // Character validation and the custom validator are set only for custom
            // configurations; otherwise earlier values stay as they were.
            if (inputFieldConfiguration.IsCustom)
            {
                _entryTypeInputField.characterValidation = inputFieldConfiguration.charactervalidation;
                _entryTypeInputField.inputValidator = inputFieldConfiguration.customValidator;
            }
        }

        /// <summary>
        /// Makes the input fields interactable or non interactable.
        /// </summary>
        private void DetermineConfigurability(DynamicInputFieldOptions options)
        {
            switch (_baseInputFieldType)
            {
                case ParameterInputFieldType.MANUAL:
                    _entryTypeInputField.interactable = options.configurable;
                    // Wildcard and key-value fields show the dropdown instead.
                    _entryTypeDropdown.interactable = options.configurable;
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    _entryTypeDropdown.interactable = options.configurable;
                    break;
            }
        }

        /// <summary>
        /// Switches between the two input fields based on the input field type. Two conditions are executed:
        /// a) First, by default, the TMP_InputField is shown and TMP_Dropdown is hidden.
        /// b) Second, when a variable, such as a character variable, needs to be changed, the TMP_Dropdown will be shown.
        /// </summary>
        /// <param name="type">The input field type of either a dropdown or manual input.</param>
        private void SetInputFieldType(ParameterInputFieldType type)
        {
            // Stored first because SetInitialState, SetText and the value handlers branch on it.
            _baseInputFieldType = type;

            switch (type)
            {
                case ParameterInputFieldType.MANUAL:
                    _entryTypeInputField.gameObject.SetActive(true);
                    _entryTypeDropdown.gameObject.SetActive(false);
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    _entryTypeInputField.gameObject.SetActive(false);
                    _entryTypeDropdown.gameObject.SetActive(true);
                    break;
            }
        }
        #endregion

        #region On Value Changed
        private void OnInputFieldValueChanged(string text)
        {
            switch (_baseInputFieldType)
            {
                case ParameterInputFieldType.MANUAL:
                    if (_usesWildcardConfiguration)
                    {
                        // Wildcard dropdown text is converted back to the stored value before the
                        // event fires.
                        InvokeValueChangedForWildcardConfiguration(text);
                    }
                    else
                    {
                        _valueChanged?.Invoke(text);
                    }
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    // Dropdown-type fields send the option text unchanged.
                    _valueChanged?.Invoke(text);
                    break;
            }
        }
        #endregion

        #region Event Helpers

        private void SetTextForWildcardConfiguration(string actualValueText)
        {
            switch (_wildCardConfiguration)
            {
                case ParameterInputFieldType.MANUAL:
                    _entryTypeInputField.text = actualValueText;
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    string wildcardText = CreateInputUtility.ConvertActualValueToWildcardText(_defaultParameterData, _parameterDataType, actualValueText);
                    SetDropdownValue(wildcardText);
                    break;
            }
        }

        private void SetTextWithoutNotifyForWildcardConfiguration(string text)
        {
            switch (_wildCardConfiguration)
            {
                case ParameterInputFieldType.MANUAL:
                    _entryTypeInputField.SetTextWithoutNotify(text);
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    string wildcardText = CreateInputUtility.ConvertActualValueToWildcardText(_defaultParameterData, _parameterDataType, text);
                    SetDropdownValueWithoutNotify(wildcardText);
                    break;
            }
        }

        private void SetTextForKeyValuePairConfiguration(string text)
        {
            string dropdownText = CreateInputUtility.ConvertActualValueToKeyValuePairText(_defaultParameterData, text);
            SetDropdownValue(dropdownText);
        }

        private void SetTextWithoutNotifyForKeyValuePairConfiguration(string text)
        {
            string dropdownText = CreateInputUtility.ConvertActualValueToKeyValuePairText(_defaultParameterData, text);
            SetDropdownValueWithoutNotify(dropdownText);
        }

        private void InvokeValueChangedForWildcardConfiguration(string text)
        {
            switch (_wildCardConfiguration)
            {
                case ParameterInputFieldType.MANUAL:
                    _valueChanged?.Invoke(text);
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    string actualValueText = CreateInputUtility.ConvertWildCardTextToActualValue(_defaultParameterData, _parameterDataType, text);
                    _valueChanged?.Invoke(actualValueText);
                    break;
            }
        }

        private void OnDropdownValueChanged(int value)
        {
            // Dropdown changes are routed through the input-field handler so wildcard conversion
            // applies to both.
            var optionText = _entryTypeDropdown.options[value].text;

            if (_usesKeyValuePairConfiguration)
            {
                // Key-value options show a display text; the stored value is looked up from it.
                optionText = CreateInputUtility.ConvertKeyValuePairTextToActualValue(_defaultParameterData, optionText);
            }
                    
            OnInputFieldValueChanged(optionText);
        }

        private void SetActivateStateOfWildcardToggle()
        {
            _wildcardToggle.gameObject.SetActive(_usesWildcardConfiguration);
        }

        public void SetWildcardToggleState(bool isOn)
        {
            _wildcardToggle.SetIsOnWithoutNotify(isOn);
            _wildcardToggleIcon.SetActive(isOn);
        }

        public void SetWildcardInput(bool isOn)
        {
            _entryTypeDropdown.gameObject.SetActive(isOn);
            _entryTypeInputField.gameObject.SetActive(!isOn);
            _wildCardConfiguration = isOn ? ParameterInputFieldType.DROPDOWN : ParameterInputFieldType.MANUAL;

            switch (_wildCardConfiguration)
            {
                case ParameterInputFieldType.MANUAL:
                    // Leaving wildcard mode copies the stored value of the current wildcard choice
                    // into the text field without raising a change.
                    var dropdownText = _entryTypeDropdown.options[_entryTypeDropdown.value].text;
                    var text = CreateInputUtility.ConvertWildCardTextToActualValue(_defaultParameterData, _parameterDataType, dropdownText);
                    _entryTypeInputField.SetTextWithoutNotify(text);
                    break;
                case ParameterInputFieldType.DROPDOWN:
                    string[] options = ParameterUtility.GetWildcardDropdownOptions(_defaultParameterData, _parameterDataType);
                    // Any wildcard option is assumed to stand for the whole set, so the first is
                    // picked; an empty option list would throw here.
                    string wildCardText = options[0]; // All wildcard options for this parameter are gonna be the same
                    // Unlike the manual branch, this raises the value change, also when the
                    // wildcard was already chosen in the dropdown.
                    SetDropdownValueWithoutNotify(wildCardText);
                    OnDropdownValueChanged(_entryTypeDropdown.value);
                    break;
            }
        }

        /// <summary>
        /// Method for toggling between wildcard input configurations.
        /// </summary>
        /// <param name="selected">The isOn state of the wildcard toggle button.</param>
        public void OnWildcardInputToggled(bool selected)
        {
            // The toggle's on state means manual entry, so it is inverted before switching.
            SetWildcardInput(!selected);
            WildcardConfigurationChanged?.Invoke(_wildCardConfiguration);
        }

        private void SetActiveStateOfMediaBrowserButton()
        {
            _mediaBrowserButton.gameObject.SetActive(_usesMediaBrowserConfiguration);
        }

        private void OnMediaBrowserButtonPressed()
        {
            MediaBrowserButtonPressed?.Invoke();
        }
        #endregion
    }
}
