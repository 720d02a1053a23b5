/*
 * Drives a scenario wizard page where the user sets a character's preset, five personality traits,
 * backstory, name, description and voice, and attaches an uploaded file; each change is written
 * straight into the wizard's character or scenario content. When the page is enabled, it is filled
 * from the wizard in create or edit mode before the change listeners are attached, so filling it
 * triggers no handler; the listeners are removed again on disable. Moving between CUSTOM and a
 * non-custom preset locks or unlocks the backstory and sliders. The last custom backstory and
 * personality are kept in fields, so returning to CUSTOM restores them. After each change that can
 * affect it, the save button is re-evaluated against the wizard's content.
 */
using Echo.AI;
using Echo.My.UI;
using Echo.Scenario;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Echo
{
    public class AvatarSettingsUIManager : MonoBehaviour
    {
        [Header("Manager Components")]
        [SerializeField]
        private MyEchoScenarioWizard _wizard;
        [SerializeField]
        private AvatarPreview _avatarPreview;
        [SerializeField]
        private EnvironmentPreview _environmentPreview;

        [Header("UI Components")]
        [SerializeField]
        private TMP_Dropdown _presetDropdown;
        [SerializeField]
        private Slider _opennessSlider;
        [SerializeField]
        private Slider _orderlinessSlider;
        [SerializeField]
        private Slider _sociabilitySlider;
        [SerializeField]
        private Slider _kindnessSlider;
        [SerializeField]
        private Slider _stabilitySlider;

        [SerializeField]
        private TMP_InputField _backstoryInputField;
        [SerializeField]
        private TMP_InputField _nameInputField;
        [SerializeField]
        private TMP_InputField _descriptionInputField;

        /// <summary>
        /// Its options are built from MyEcho.ai.LoadedVoiceData in array order, so a dropdown index
        /// is used directly as an index into that array.
        /// </summary>
        [SerializeField]
        private TMP_Dropdown _voiceDropdown;
        [SerializeField]
        private Button _saveButton;

        [Header("Localization")]
        [SerializeField]
        private LocalizedString _fileUploadErrorTitle;
        [SerializeField]
        private LocalizedString _incorrectFileTypeMessage;
        [SerializeField]
        private LocalizedString _fileSizeExceededMessage;
        [SerializeField]
        private LocalizedString _presetBackstroryPlaceholder;
        [SerializeField]
        private LocalizedString _instructorPresetTitle;
        [SerializeField]
        private LocalizedString _customPresetTitle;
        /// <summary>
        /// Shown as the backstory title while a non-custom preset locks the field; the title
        /// captured in Awake replaces it under CUSTOM.
        /// </summary>
        [SerializeField]
        private LocalizedString _overridenBackstoryTitle;
        [SerializeField]
        private LocalizedString _deleteFileTitle;
        [SerializeField]
        private LocalizedString _deleteFileMessage;
        [SerializeField]
        private LocalizedString _deletingFileMessage;
        [SerializeField]
        private LocalizedString _deletedFileMessage;
        [SerializeField]
        private LocalizeStringEvent _backstoryTitleStringEvent;

        [Header("File Upload")]
        [SerializeField]
        private GameObject _activeFile;
        [SerializeField]
        private GameObject _uploadFile;
        [SerializeField]
        private TMP_Text _activeFileName;

        /// <summary>
        /// Filled once in Awake with the slider colour components that start in the organisation
        /// colour; the same set is greyed and recoloured as the sliders are locked and unlocked.
        /// </summary>
        private readonly List<SetColorPreset> _sliderColorPresets = new(10);
        /// <summary>
        /// The title reference set in the inspector, captured in Awake before any preset swaps it
        /// out.
        /// </summary>
        private LocalizedString _requiredBackstoryTitle;
        private MyEchoMenuManager _menuManager;
        /// <summary>
        /// Limit for uploaded files of every allowed type, compared against whole megabytes.
        /// </summary>
        private const int MAX_IMAGE_SIZE_MB = 10;
        private static readonly string[] _allowedFileExtensions = { ".c", ".cpp", ".doc", ".docx", ".html", ".java", ".json", ".md", ".pdf", ".php", ".pptx", ".py", ".rb", ".tex", ".txt", ".css", ".js", ".sh", ".ts" };

        /// <summary>
        /// _customBackstory and _customPersonality hold what was last entered under CUSTOM, so
        /// leaving for a preset and coming back restores it.
        /// </summary>
        private string _customBackstory;
        private AICharacterPersonality _customPersonality;
        /// <summary>
        /// Placeholder text from the scene, restored under CUSTOM after a preset has replaced it.
        /// </summary>
        private string _initialBackstoryPlaceholder;

        /// <summary>
        /// Captures the scene's defaults once, before OnEnable can change the title, placeholder or
        /// slider colours.
        /// </summary>
        private void Awake()
        {
            _menuManager = GetComponentInParent<MyEchoMenuManager>();
            _requiredBackstoryTitle = _backstoryTitleStringEvent.StringReference;
            _initialBackstoryPlaceholder = ((TMP_Text)_backstoryInputField.placeholder).text;

            AddColorPresets(_opennessSlider);
            AddColorPresets(_orderlinessSlider);
            AddColorPresets(_sociabilitySlider);
            AddColorPresets(_kindnessSlider);
            AddColorPresets(_stabilitySlider);
        }

        /// <summary>
        /// Runs each time the page is shown. Filling from the wizard comes before AddListeners, so
        /// text assignments made during filling, such as in SetCustomPresetInterfaceState, reach no
        /// handler.
        /// </summary>
        private void OnEnable()
        {
            _avatarPreview.EnableAvatar();
            _avatarPreview.SetCameraFovMode(AvatarPreview.CameraFovModes.combined);
            _avatarPreview.ResetAvatarPreview();
            InitializeFromWizardMode();
            AddListeners();
        }

        private void OnDisable()
        {
            RemoveListeners();
        }

        /// <summary>
        /// Plays the sample for the voice selected in the dropdown, whose index maps straight into
        /// LoadedVoiceData. Nothing plays when the wizard returns no clip.
        /// </summary>
        public void PreviewVoice()
        {
            AICharacterVoice[] voices = MyEcho.ai.LoadedVoiceData;
            int selectedVoiceIndex = _voiceDropdown.value;
            AICharacterVoice selectedVoice = voices[selectedVoiceIndex];
            AudioClip voiceAudio = _wizard.GetPreviewVoiceAudio(selectedVoice.voiceIdentifier);
            if (voiceAudio == null)
            {
                return;
            }

            _avatarPreview.StartPreview(voiceAudio, selectedVoice.voiceIdentifier);
        }

        /// <summary>
        /// Hides the current file row while the picker is open; OnFileUploaded then either shows
        /// the new file or restores the row for the file the wizard already holds.
        /// </summary>
        public void UploadFile()
        {
            _activeFile.SetActive(false);
            WebGLFileUploader.SelectFile(OnFileUploaded);
        }

        private void OnFileUploaded(string fileName, byte[] fileBytes)
        {
            // A cancelled or empty selection arrives as null or zero bytes and is ignored without
            // a popup; as with a rejected file, the file kept so far is shown again.
            if (fileBytes is null || fileBytes.Length == 0)
            {
                SetFileDisplayState(_wizard.FileToDisplay != null);
                return;
            }

            string fileExtension = Path.GetExtension(fileName);
            // The extension check ignores case, so "notes.TXT" passes; a file with no extension
            // is rejected.
            if (!_allowedFileExtensions.Contains(fileExtension.ToLowerInvariant()))
            {
                SetFileDisplayState(_wizard.FileToDisplay != null);
                _menuManager.defaultPopup.OpenWithLocalizedText(_fileUploadErrorTitle, _incorrectFileTypeMessage, false);
                return;
            }

            // Integer division truncates, so 10.9 MB counts as 10 and passes. For example,
            // 11,534,336 bytes / 1,048,576 = 11, which is over 10 and is rejected.
            int fileSizeMB = fileBytes.Length / (1024 * 1024);
            if (fileSizeMB > MAX_IMAGE_SIZE_MB)
            {
                SetFileDisplayState(_wizard.FileToDisplay != null);
                _menuManager.defaultPopup.OpenWithLocalizedText(_fileUploadErrorTitle, _fileSizeExceededMessage, false);
                return;
            }

            // Only a file that passed both checks reaches the wizard; its name and the active row
            // are then shown, and saving is checked again.
            _wizard.UploadFile(fileName, fileBytes);
            _activeFileName.text = fileName;
            SetFileDisplayState(true);
            ValidateSavingAvailability();
        }

        /// <summary>
        /// Asks for confirmation first. Only a confirm runs RemoveFile, which clears the row, runs
        /// the wizard's delete routine behind a progress popup and then reports completion in the
        /// same popup.
        /// </summary>
        public void DeleteFile()
        {
            _menuManager.defaultPopup.OpenWithLocalizedText(_deleteFileTitle, _deleteFileMessage, true);
            // The popup clears its handlers on each opening, so the handler runs once a request.
            _menuManager.defaultPopup.onButtonConfirm += RemoveFile;

            void RemoveFile()
            {
                _activeFileName.text = string.Empty;
                // Saving stays blocked while the delete routine runs and on completion is
                // enabled again only when the name, backstory and description are valid.
                _saveButton.interactable = false;
                SetFileDisplayState(false);

                IEnumerator routine = _wizard.DeleteFileRoutine();
                _menuManager.defaultPopup.OpenForRoutineLocalized(_deleteFileTitle, _deletingFileMessage, routine, OnCompletedCallback);

                void OnCompletedCallback(Popup popup)
                {
                    popup.OpenWithLocalizedText(_deleteFileTitle, _deletedFileMessage, false);
                    ValidateSavingAvailability();
                }
            }
        }

        /// <summary>
        /// Shows exactly one of the two rows: the active file row or the upload prompt.
        /// </summary>
        private void SetFileDisplayState(bool active)
        {
            _activeFile.SetActive(active);
            _uploadFile.SetActive(!active);
        }

        /// <summary>
        /// Pairs with RemoveListeners: OnEnable attaches after initialisation and OnDisable
        /// detaches, so each handler is registered once per enabled period.
        /// </summary>
        private void AddListeners()
        {
            _presetDropdown.onValueChanged.AddListener(OnPresetChanged);
            _opennessSlider.onValueChanged.AddListener(OnOpennessChanged);
            _orderlinessSlider.onValueChanged.AddListener(OnOrderlinessChanged);
            _sociabilitySlider.onValueChanged.AddListener(OnSociabilityChanged);
            _kindnessSlider.onValueChanged.AddListener(OnKindnessChanged);
            _stabilitySlider.onValueChanged.AddListener(OnStabilityChanged);

            _backstoryInputField.onValueChanged.AddListener(OnBackstoryChanged);
            _nameInputField.onValueChanged.AddListener(OnNameChanged);
            _descriptionInputField.onValueChanged.AddListener(OnDescriptionChanged);

            _voiceDropdown.onValueChanged.AddListener(OnVoiceChanged);
        }

        private void RemoveListeners()
        {
            _presetDropdown.onValueChanged.RemoveListener(OnPresetChanged);
            _opennessSlider.onValueChanged.RemoveListener(OnOpennessChanged);
            _orderlinessSlider.onValueChanged.RemoveListener(OnOrderlinessChanged);
            _sociabilitySlider.onValueChanged.RemoveListener(OnSociabilityChanged);
            _kindnessSlider.onValueChanged.RemoveListener(OnKindnessChanged);
            _stabilitySlider.onValueChanged.RemoveListener(OnStabilityChanged);

            _backstoryInputField.onValueChanged.RemoveListener(OnBackstoryChanged);
            _nameInputField.onValueChanged.RemoveListener(OnNameChanged);
            _descriptionInputField.onValueChanged.RemoveListener(OnDescriptionChanged);

            _voiceDropdown.onValueChanged.RemoveListener(OnVoiceChanged);
        }

        /// <summary>
        /// The dropdown index is cast straight to AICharacterPreset, so the option order must
        /// follow the enum's values. The wizard is updated before the interface, so any backstory
        /// change raised while the interface switches already sees the new preset and leaves
        /// _customBackstory alone.
        /// </summary>
        private void OnPresetChanged(int index)
        {
            AICharacterPreset newPreset = (AICharacterPreset)index;
            AICharacterPreset previousPreset = _wizard.CharacterContent.preset;
            _wizard.UpdateCharacterPreset(newPreset);
            UpdateSelectableInterfaceFromPreset(newPreset, previousPreset);
            // Whether a backstory is required depends on the preset.
            ValidateSavingAvailability();
        }

        /// <summary>
        /// Each trait handler reads the wizard's personality, sets one trait, and writes the result
        /// to _customPersonality and back to the wizard. The cast drops the fraction, so a slider
        /// value of 3.7 stores 3. The sliders are non-interactable under a preset, so user input
        /// reaches these handlers only under CUSTOM.
        /// </summary>
        private void OnOpennessChanged(float value)
        {
            AICharacterPersonality currentPersonality = _wizard.CharacterContent.personality;
            currentPersonality.openness = (int)value;
            _customPersonality = currentPersonality;
            _wizard.UpdateCharacterPersonality(currentPersonality);
        }

        private void OnOrderlinessChanged(float value)
        {
            AICharacterPersonality currentPersonality = _wizard.CharacterContent.personality;
            currentPersonality.orderliness = (int)value;
            _customPersonality = currentPersonality;
            _wizard.UpdateCharacterPersonality(currentPersonality);
        }

        private void OnSociabilityChanged(float value)
        {
            AICharacterPersonality currentPersonality = _wizard.CharacterContent.personality;
            currentPersonality.sociability = (int)value;
            _customPersonality = currentPersonality;
            _wizard.UpdateCharacterPersonality(currentPersonality);
        }

        private void OnKindnessChanged(float value)
        {
            AICharacterPersonality currentPersonality = _wizard.CharacterContent.personality;
            currentPersonality.kindness = (int)value;
            _customPersonality = currentPersonality;
            _wizard.UpdateCharacterPersonality(currentPersonality);
        }

        private void OnStabilityChanged(float value)
        {
            AICharacterPersonality currentPersonality = _wizard.CharacterContent.personality;
            currentPersonality.stability = (int)value;
            _customPersonality = currentPersonality;
            _wizard.UpdateCharacterPersonality(currentPersonality);
        }

        private void OnBackstoryChanged(string newBackstory)
        {
            // The backstory typed on CUSTOM is kept, so returning to CUSTOM from a preset restores it.
            if (_wizard.CharacterContent.preset == AICharacterPreset.CUSTOM)
            {
                _customBackstory = newBackstory;
            }
            _wizard.UpdateCharacterBackstory(newBackstory);
            ValidateSavingAvailability();
        }

        private void OnNameChanged(string newName)
        {
            _wizard.UpdateCharacterName(newName);
            ValidateSavingAvailability();
        }

        private void OnDescriptionChanged(string newDescription)
        {
            _wizard.UpdateCharacterDescription(newDescription);
            ValidateSavingAvailability();
        }

        /// <summary>
        /// Relies on the dropdown options matching LoadedVoiceData index for index.
        /// </summary>
        private void OnVoiceChanged(int index)
        {
            AICharacterVoice[] voices = MyEcho.ai.LoadedVoiceData;
            _wizard.UpdateCharacterVoice(voices[index]);
        }

        /// <summary>
        /// Sets the remembered custom backstory and the field together without raising
        /// OnBackstoryChanged, so the wizard's backstory is not touched.
        /// </summary>
        private void SetCustomBackstoryText(string backstory)
        {
            _customBackstory = backstory;
            _backstoryInputField.SetTextWithoutNotify(backstory);
        }

        /// <summary>
        /// Acts only when the selection crosses the CUSTOM boundary; a move between two non-custom
        /// presets matches neither branch and changes nothing here. InitializeForEditMode passes
        /// CUSTOM as previousPreset to force the locked state for a stored preset.
        /// </summary>
        private void UpdateSelectableInterfaceFromPreset(AICharacterPreset selectedPreset, AICharacterPreset previousPreset)
        {
            if (previousPreset == AICharacterPreset.CUSTOM && selectedPreset != AICharacterPreset.CUSTOM)
            {
                SetPresetInterfaceState(selectedPreset);
            }
            else if (previousPreset != AICharacterPreset.CUSTOM && selectedPreset == AICharacterPreset.CUSTOM)
            {
                SetCustomPresetInterfaceState();
            }
        }

        /// <summary>
        /// Unlocks the backstory and sliders and restores the values kept from the last CUSTOM
        /// edit, along with the title and placeholder captured in Awake. Unlike
        /// SetTextWithoutNotify, assigning text goes through the field's change event, so with
        /// listeners attached the wizard also receives the restored backstory.
        /// </summary>
        private void SetCustomPresetInterfaceState()
        {
            _backstoryInputField.text = _customBackstory;
            _backstoryInputField.interactable = true;
            _backstoryTitleStringEvent.StringReference = _requiredBackstoryTitle;
            SetPersonalitySliderActiveState(true);
            SetPersonalitySliders(_customPersonality);
            ((TMP_Text)_backstoryInputField.placeholder).text = _initialBackstoryPlaceholder;
        }

        /// <summary>
        /// Locks the page for a preset. The field is emptied, the sliders show the personality from
        /// AICharacterPersonality.FromPreset and turn grey, and the placeholder is rebuilt in a
        /// coroutine.
        /// </summary>
        private void SetPresetInterfaceState(AICharacterPreset selectedPreset)
        {
            _backstoryInputField.text = string.Empty;
            _backstoryInputField.interactable = false;
            _backstoryTitleStringEvent.StringReference = _overridenBackstoryTitle;
            SetPersonalitySliders(AICharacterPersonality.FromPreset(selectedPreset));
            SetPersonalitySliderActiveState(false);
            StartCoroutine(SetNonCustomPresetBackstoryPlaceholderRoutine(selectedPreset));
        }

        /// <summary>
        /// Waits one frame, then builds the placeholder from localised parts. For INSTRUCTOR the
        /// result is the placeholder text, a space, the instructor title, then " preset."; for
        /// other presets the title is skipped, leaving two spaces before "preset.".
        /// </summary>
        private IEnumerator SetNonCustomPresetBackstoryPlaceholderRoutine(AICharacterPreset preset)
        {
            yield return null;
            TMP_Text placeholder = (TMP_Text)_backstoryInputField.placeholder;
            placeholder.text = string.Empty;
            yield return placeholder.AppendLocalizedStringRoutine(_presetBackstroryPlaceholder);
            placeholder.text += " ";
            if (preset == AICharacterPreset.INSTRUCTOR)
            {
                yield return placeholder.AppendLocalizedStringRoutine(_instructorPresetTitle);
            }
            placeholder.text += " " + "preset.";
        }

        /// <summary>
        /// Only CREATE and EDIT are handled; in any other mode the fields keep whatever the last
        /// visit left in them.
        /// </summary>
        private void InitializeFromWizardMode()
        {
            switch (_wizard.GetWizardModeForPage(gameObject))
            {
                case ScenarioWizardMode.CREATE:
                    InitializeForCreateMode();
                    break;

                case ScenarioWizardMode.EDIT:
                    InitializeForEditMode();
                    break;
            }
        }

        /// <summary>
        /// Resets the page and the wizard's character: default personality, empty texts, the first
        /// loaded voice and CUSTOM, so LoadedVoiceData needs at least one entry. Save starts
        /// disabled because the name and description are empty.
        /// </summary>
        private void InitializeForCreateMode()
        {
            InitializePresetDropdown(0);

            AICharacterPersonality customPersonality = AICharacterPersonality.Default;
            SetCustomPersonalityInterface(customPersonality);
            _wizard.UpdateCharacterPersonality(customPersonality);

            SetCustomBackstoryText(string.Empty);

            _nameInputField.SetTextWithoutNotify(string.Empty);
            _descriptionInputField.SetTextWithoutNotify(string.Empty);

            AICharacterVoice[] loadedVoices = MyEcho.ai.LoadedVoiceData;
            AICharacterVoice firstVoice = loadedVoices[0];
            InitializeVoiceDropdown(loadedVoices, 0);
            _wizard.UpdateCharacterVoice(firstVoice);

            // Runs before the wizard is set to CUSTOM; listeners are not attached yet, so the text
            // assignment inside reaches no handler.
            SetCustomPresetInterfaceState();
            _wizard.UpdateCharacterPreset(AICharacterPreset.CUSTOM);

            SetFileDisplayState(false);
            // Reapplies the environment remembered by EnvironmentPreview rather than choosing a
            // new one.
            _environmentPreview.RestoreSelectedEnvironment();
            _saveButton.interactable = false;
        }

        /// <summary>
        /// Fills the page from the wizard's stored character and scenario. Listeners are not
        /// attached yet, so only the explicit wizard updates below change the wizard's content.
        /// </summary>
        private void InitializeForEditMode()
        {
            ScenarioContent scenarioData = _wizard.ScenarioData.scenarioContent;
            AICharacterContent character = _wizard.CharacterContent;
            AICharacterPreset preset = character.preset;

            InitializePresetDropdown((int)preset);

            if (preset == AICharacterPreset.CUSTOM)
            {
                SetCustomBackstoryText(character.backstory);
                SetCustomPersonalityInterface(character.personality);
                // An earlier visit may have left the page preset-locked.
                SetCustomPresetInterfaceState();
            }
            else
            {
                // The wizard keeps the custom personality under a preset, so a later switch to
                // CUSTOM restores this character's, not one left by an earlier scenario.
                _customPersonality = character.personality;
                UpdateSelectableInterfaceFromPreset(preset, AICharacterPreset.CUSTOM);
            }

            _nameInputField.SetTextWithoutNotify(character.name);
            _descriptionInputField.SetTextWithoutNotify(scenarioData.meta.description);

            AICharacterVoice[] loadedVoices = MyEcho.ai.LoadedVoiceData;
            // -1 when no loaded voice has the stored identifier.
            int index = System.Array.FindIndex(loadedVoices, v => v.voiceIdentifier == character.voiceIdentifier);
            if (index == -1)
            {
                Debug.LogWarning($"Voice with identifier '{character.voiceIdentifier}' not found. Defaulting to first voice.");
                _wizard.UpdateCharacterVoice(loadedVoices[0]);
            }
            // An unknown stored voice falls back to the first entry, in the dropdown and the wizard.
            InitializeVoiceDropdown(loadedVoices, index == -1 ? 0 : index);

            InitializeFileActiveStateForEditMode();

            // The environment follows the scenario's model identifier; an empty one selects the
            // default preset.
            _environmentPreview.SelectEnvironment(_wizard.ScenarioData.modelIdentifier);

            // A page returned to in this wizard run may not have passed validation yet.
            ValidateSavingAvailability();
        }

        /// <summary>
        /// Shows the active file row with its name when the wizard reports a non-empty file,
        /// otherwise the upload prompt.
        /// </summary>
        private void InitializeFileActiveStateForEditMode()
        {
            string fileToDisplay = _wizard.FileToDisplay;
            if (!string.IsNullOrEmpty(fileToDisplay))
            {
                SetFileDisplayState(true);
                _activeFileName.text = fileToDisplay;
            }
            else
            {
                SetFileDisplayState(false);
            }
        }

        private void InitializePresetDropdown(int indexToSelect)
        {
            _presetDropdown.SetValueWithoutNotify(indexToSelect);
        }

        private void SetCustomPersonalityInterface(AICharacterPersonality personality)
        {
            _customPersonality = personality;
            SetPersonalitySliders(personality);
        }

        private void SetPersonalitySliders(AICharacterPersonality personality)
        {
            _opennessSlider.SetValueWithoutNotify(personality.openness);
            _orderlinessSlider.SetValueWithoutNotify(personality.orderliness);
            _sociabilitySlider.SetValueWithoutNotify(personality.sociability);
            _kindnessSlider.SetValueWithoutNotify(personality.kindness);
            _stabilitySlider.SetValueWithoutNotify(personality.stability);
        }

        /// <summary>
        /// Rebuilds the options from the voice names in array order, keeping dropdown indexes
        /// aligned with the array; SetValueWithoutNotify keeps OnVoiceChanged from firing.
        /// </summary>
        private void InitializeVoiceDropdown(AICharacterVoice[] voices, int indexToSelect)
        {
            List<string> voiceNames = voices.Select(v => v.name).ToList();
            _voiceDropdown.ClearOptions();
            _voiceDropdown.AddOptions(voiceNames);
            _voiceDropdown.SetValueWithoutNotify(indexToSelect);
        }

        /// <summary>
        /// Reads only the wizard's state, so each caller updates the wizard first. The name and
        /// description must be non-empty, and the backstory is required only under CUSTOM. For
        /// example, INSTRUCTOR with a name, a description and an empty backstory makes save
        /// interactable.
        /// </summary>
        private void ValidateSavingAvailability()
        {
            AICharacterContent character = _wizard.CharacterContent;
            bool isValidName = !string.IsNullOrEmpty(character.name);
            bool isValidBackstory = character.preset != AICharacterPreset.CUSTOM || !string.IsNullOrEmpty(character.backstory);
            bool isValidDescription = !string.IsNullOrEmpty(_wizard.ScenarioData.scenarioContent.meta.description);
            _saveButton.interactable = isValidName && isValidBackstory && isValidDescription;
        }

        /// <summary>
        /// Keeps only components that start in OrgIdentity. Because this runs in Awake, later
        /// greying does not change which components get recoloured.
        /// </summary>
        private void AddColorPresets(Slider slider)
        {
            SetColorPreset[] presets = slider.GetComponentsInChildren<SetColorPreset>();
            foreach (SetColorPreset preset in presets)
            {
                if (preset.Color == ColorPresetSystem.ColorTypes.OrgIdentity)
                {
                    _sliderColorPresets.Add(preset);
                }
            }
        }

        /// <summary>
        /// Under a preset, the collected slider components turn GenericGrey and the sliders stop
        /// taking input; under CUSTOM both are reversed.
        /// </summary>
        private void SetPersonalitySliderActiveState(bool active)
        {
            if (active)
            {
                foreach (SetColorPreset sliderColor in _sliderColorPresets)
                {
                    sliderColor.Color = ColorPresetSystem.ColorTypes.OrgIdentity;
                }

                _opennessSlider.interactable = true;
                _orderlinessSlider.interactable = true;
                _sociabilitySlider.interactable = true;
                _kindnessSlider.interactable = true;
                _stabilitySlider.interactable = true;
            }
            else
            {
                foreach (SetColorPreset sliderColor in _sliderColorPresets)
                {
                    sliderColor.Color = ColorPresetSystem.ColorTypes.GenericGrey;
                }

                _opennessSlider.interactable = false;
                _orderlinessSlider.interactable = false;
                _sociabilitySlider.interactable = false;
                _kindnessSlider.interactable = false;
                _stabilitySlider.interactable = false;
            }
        }
    }
}
