/*
 * Drives the scenario browser of the create menu. It turns the scenarios, templates and
 * interactables held by EchoCreate into entry lists for live, concept and template scenarios,
 * shows the chosen entry in scenarioInfo, and runs user actions on that entry. Each action follows
 * one pattern: a public method opens a confirmation popup, or confirms at once when there is no
 * popup. The confirm handler then records ScenarioBeingUpdated and hands an upload, publish or
 * delete routine to the popup. A completion callback closes the popup, rebuilds the entry lists
 * from the loaded data and reselects the updated scenario in the matching tab. Actions read their
 * target from scenarioInfo.DisplayedEntry rather than from the selected list row, and they rely on
 * Start having filled _createMenuManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Echo.Scenario;
using Echo.Shared;
using Echo.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class ScenarioBrowserManager : MonoBehaviour, IScenarioListEntryManager
    {
        #region Public Properties
        /// <summary>
        /// Identifier of the scenario the latest action touched. It is set through
        /// SetScenarioBeingUpdated before each routine and read afterwards to find and reselect
        /// that scenario once the lists are rebuilt. Null means there is nothing to reselect, and
        /// OnDisable resets it to null.
        /// </summary>
        public string ScenarioBeingUpdated { get; set; } = null;
        #endregion
        
        #region SerializeFields
        [Header("Scenario List Objects")]
        [SerializeField] private CreateScenarioList _scenarioList;
        /// <summary>
        /// Tab toggles for the three lists. Most completion handlers set isOn, which notifies the
        /// toggle's listeners. The concept paths use SetIsOnWithoutNotify instead and then apply
        /// the concept filter by hand.
        /// </summary>
        [SerializeField] private Toggle _conceptToggle;
        [SerializeField] private Toggle _templateToggle;
        [SerializeField] private Toggle _liveToggle;
        
        [Header("Scenario Selection Objects")]
        [SerializeField] private GameObject _noScenarioObject;
        /// <summary>
        /// Info panel for the chosen scenario. Its DisplayedEntry is the target of every action
        /// below, and its title and description edit events drive renaming and description changes.
        /// </summary>
        public CreateScenarioInfo scenarioInfo;
        
        [Header("Localization Strings")]
        [SerializeField] private LocalizedString _formatCopy;
        /// <summary>
        /// Suffix for a template's title, used the same way as _formatCopy.
        /// </summary>
        [SerializeField] private LocalizedString _formatTemplate;
        [SerializeField] private LocalizedString _popupDuplicateTitle;
        [SerializeField] private LocalizedString _popupDuplicateText;
        [SerializeField] private LocalizedString _popupDuplicatingText;
        [SerializeField] private LocalizedString _popupDeleteTitle;
        [SerializeField] private LocalizedString _popupDeleteText;
        [SerializeField] private LocalizedString _popupDeletingText;
        [SerializeField] private LocalizedString _popupAddTitle;
        [SerializeField] private LocalizedString _popupAddText;
        [SerializeField] private LocalizedString _popupEditTitle;
        [SerializeField] private LocalizedString _popupEditText;
        [SerializeField] private LocalizedString _popupTemplateTitle;
        [SerializeField] private LocalizedString _popupTemplateText;
        [SerializeField] private LocalizedString _popupTemplatingText;
        [SerializeField] private LocalizedString _popupActivateTitle;
        [SerializeField] private LocalizedString _popupActivateText;
        [SerializeField] private LocalizedString _popupActivatingText;
        [SerializeField] private LocalizedString _popupRefreshTitle;
        [SerializeField] private LocalizedString _popupRefreshText;
        [SerializeField] private LocalizedString _popupDeactivateTitle;
        [SerializeField] private LocalizedString _popupDeactivateText;
        [SerializeField] private LocalizedString _popupDeactivatingScenarioText;
        [SerializeField] private LocalizedString _popupDeactivatingTemplateText;
        [SerializeField] private LocalizedString _popupSaveTitle;
        [SerializeField] private LocalizedString _popupSaveText;
        [SerializeField] private LocalizedString _popupWarningTitle;
        [SerializeField] private LocalizedString _popupWarningEmptyText;
        [SerializeField] private LocalizedString _popupWarningTemplateText;
        [SerializeField] private LocalizedString _popupWarningDuplicateScenarioText;
        [SerializeField] private LocalizedString _popupWarningDuplicateTemplateText;
        [SerializeField] private LocalizedString _popupRenameTitle;
        [SerializeField] private LocalizedString _popupRenameText;
        [SerializeField] private LocalizedString _popupDescriptionTitle;
        [SerializeField] private LocalizedString _popupDescriptionText;
        
        [Header("Event")]
        [SerializeField] private UnityEvent _onAddScenario;
        /// <summary>
        /// Raised only after the displayed scenario passes its validity check and has been set as
        /// EchoCreate's selected scenario.
        /// </summary>
        [SerializeField] private UnityEvent _onEditScenario;
        
        [Header("Refresh Settings")]
        [SerializeField] private ButtonFeedback _refreshButtonFeedback;
        #endregion

        #region ReadonlyLists
        /// <summary>
        /// These references never change. ReloadScenarioEntries clears and refills all three lists,
        /// so any holder of a list sees the new contents. Published scenarios go to live,
        /// unpublished ones to concept, and templates to template.
        /// </summary>
        public readonly List<ScenarioEntry> liveScenarioEntryList = new List<ScenarioEntry>();
        public readonly List<ScenarioEntry> conceptScenarioEntryList = new List<ScenarioEntry>();
        public readonly List<ScenarioEntry> templateScenarioEntryList = new List<ScenarioEntry>();
        #endregion
        
        
        #region Private Variables
        /// <summary>
        /// Row currently marked as selected. ResetSelectedScenarioEntry unmarks it and empties this
        /// before the lists are rebuilt.
        /// </summary>
        private Optional<ScenarioListEntry> _selectedScenarioEntry = Optional<ScenarioListEntry>.None();
        /// <summary>
        /// Taken from scenarioInfo in Start and refilled by ReloadInteractableEntries.
        /// </summary>
        private CreateScenarioInteractablesList _interactablesList;
        private CreateMenuManager _createMenuManager;
        /// <summary>
        /// Title waiting for confirmation in RenameScenario. StartScenarioRename applies it and
        /// OnRenameToExistingCanceled drops it; both set it back to null.
        /// </summary>
        private string _scenarioTitleToRename = null;
        #endregion

        #region MonoBehavior Functions
        /// <summary>
        /// Subscribes to title and description edits while enabled. OnDisable removes the same
        /// handlers, so a disabled browser does not react and re-enabling does not attach them
        /// twice.
        /// </summary>
        private void OnEnable()
        {
            scenarioInfo.ScenarioTitleEdited += RenameScenario;
            scenarioInfo.ScenarioDescriptionEdited += EditScenarioDescription;

            // Each enable starts the list in its loading style.
            _scenarioList.SetLoadingStyle();
        }

        private void OnDisable()
        {
            scenarioInfo.ScenarioTitleEdited -= RenameScenario;
            scenarioInfo.ScenarioDescriptionEdited -= EditScenarioDescription;

            // Clearing this keeps a later InitializeScenarioEntries from reselecting a scenario
            // left over from before the browser was disabled.
            ScenarioBeingUpdated = null;
        }

        private void Start()
        {
            // Unity calls OnEnable before Start, so both references are null during the first
            // OnEnable. GetComponentInParent searches this object and then its ancestors.
            _createMenuManager = GetComponentInParent<CreateMenuManager>();
            _interactablesList = scenarioInfo.scenarioInteractablesList;
        }
        #endregion

        #region Functions
        public void SelectScenario(ScenarioListEntry scenarioEntry)
        {
            // The row is wrapped in the Optional, and the info panel is filled from the row's
            // scenarioEntryData.
            _selectedScenarioEntry = scenarioEntry;
            _noScenarioObject.SetActive(false);
            scenarioInfo.gameObject.SetActive(true);
            
            scenarioInfo.SetInfo(scenarioEntry.scenarioEntryData);
        }

        public void ResetSelectedScenarioDisplay()
        {
            _noScenarioObject.SetActive(true);
            scenarioInfo.gameObject.SetActive(false);
        }

        public void ResetSelectedScenarioEntry()
        {
            // Returns quietly when no row is selected, so callers may invoke it at any time.
            if (!_selectedScenarioEntry.HasValue) return;
            _selectedScenarioEntry.Value.SetSelectedState(false);
            _selectedScenarioEntry = Optional<ScenarioListEntry>.None();
        }

        public void ReloadScenarioList()
        {
            if (_selectedScenarioEntry.HasValue) ResetSelectedScenarioEntry();
            // The callback runs once both downloads have finished; it rebuilds the lists and turns
            // the refresh feedback off. The loading style and feedback below are set right after
            // the coroutine starts.
            StartCoroutine(RefreshScenariosAndCreationDataRoutine(() =>
            {
                InitializeScenarioEntries();
                _refreshButtonFeedback.Enable(false);
            }));
            _scenarioList.SetLoadingStyle();
            _refreshButtonFeedback.Enable(true);
        }

        public void InitializeScenarioList()
        {
            // Builds from data that is already loaded, without the downloads that
            // ReloadScenarioList performs first.
            InitializeScenarioEntries();
        }

        private void InitializeScenarioEntries()
        {
            LoadScenarioAndInteractableEntries();
            _scenarioList.FillScenarioListByCurrentType();
            
            // A scenario recorded by an earlier action is reselected once the widget shows the
            // rebuilt list.
            if (ScenarioBeingUpdated != null)
            {
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }

        private void LoadScenarioAndInteractableEntries()
        {
            var loadedInteractables = EchoCreate.interactables.GetLoadedInteractables();
            
            // Interactable tiles are rebuilt only when at least one interactable is loaded; an
            // empty result leaves the cached tiles in place.
            if (loadedInteractables.Length > 0)
            {
                ReloadInteractableEntries(loadedInteractables);
            }

            var loadedScenarios = EchoCreate.scenarios.GetLoadedScenarios();
            var loadedTemplates = EchoCreate.scenarios.GetLoadedScenarioTemplates();

            // When neither scenarios nor templates are loaded, the old entry lists are kept.
            if (loadedScenarios.Length == 0 && loadedTemplates.Length == 0) return;
            ReloadScenarioEntries(loadedScenarios, loadedTemplates);
        }

        private void ReloadInteractableEntries(InteractableData[] loadedInteractableData)
        {
            // Cached tiles are cleared first, so the list ends with exactly one tile per loaded
            // interactable. Each tile's thumbnail comes from that interactable's imageFileName.
            _interactablesList.ClearCachedEntries();

            for (int i = 0; i < loadedInteractableData.Length; i++)
            {
                var thumbnail = EchoCreate.images.GetTexture(loadedInteractableData[i].interactableContent.imageFileName);
                _interactablesList.AddTileEntry(loadedInteractableData[i], thumbnail);
            }
        }

        private void ReloadScenarioEntries(ScenarioData[] loadedScenarioData, ScenarioData[] loadedTemplates)
        {
            // All three lists are emptied before refilling. An empty scenario array therefore
            // leaves live and concept empty, and an empty template array leaves templates empty.
            liveScenarioEntryList.Clear();
            conceptScenarioEntryList.Clear();
            templateScenarioEntryList.Clear();

            // Captured by GetModelInfoForScenario below.
            var models = EchoCreate.models.loadedModels;
            
            if (loadedScenarioData.Length > 0)
            {
                // Each scenario lands in exactly one of live or concept by its published flag. For
                // example, three scenarios flagged true, false and false give one live entry and
                // two concept entries.
                AddEntries(liveScenarioEntryList, loadedScenarioData.Where(s => s.published).ToArray());
                AddEntries(conceptScenarioEntryList, loadedScenarioData.Where(s => !s.published).ToArray());
            }

            // Builds one entry per scenario, pairing it with its model's title and thumbnail and a
            // local date string.
            void AddEntries(List<ScenarioEntry> entries, ScenarioData[] scenarioData)
            {
                for (int i = 0; i < scenarioData.Length; i++)
                {
                    var info = scenarioData[i];
                    
                    // Finds the model by modelIdentifier through GetModelInfoForScenario.
                    var modelInfo = GetModelInfoForScenario(info);
                    var modelThumbnail = EchoCreate.images.GetTexture(modelInfo.modelContent.imageFileName);

                    // lastUpdated must match "dd-MM-yyyy HH:mm" exactly, or ParseExact throws a
                    // FormatException and ends the rebuild. A null provider means the current
                    // culture. The parsed value has Unspecified kind, which ToLocalTime treats as
                    // UTC, so the stored time is shifted to the device's zone and then written
                    // back in the same pattern.
                    var dateTime = DateTime.ParseExact(info.lastUpdated, "dd-MM-yyyy HH:mm", null);
                    var localDateString = dateTime.ToLocalTime().ToString("dd-MM-yyyy HH:mm");

                    entries.Add(new ScenarioEntry
                    {
                        data = info,
                        modelName = modelInfo.modelContent.title,
                        thumbnail = modelThumbnail,
                        date = localDateString
                    });
                }
            }
            
            // Linear search that returns the first model with the same identifier, or default when
            // no loaded model matches.
            ModelData GetModelInfoForScenario(ScenarioData info)
            {
                for (int i = 0; i < models.Length; i++)
                {
                    if(info.modelIdentifier == models[i].modelIdentifier) return models[i];
                }

                return default;
            }

            // Templates use the same entry building as scenarios, but all of them go to the
            // template list without a published split.
            if (loadedTemplates.Length > 0)
            {
                AddEntries(templateScenarioEntryList, loadedTemplates);
            }
        }

        /// <summary>
        /// Handler for title edits; an unchanged title is ignored. Otherwise the new title is held
        /// as pending and checked first against scenario titles, then against template titles. A
        /// lookup counts as a clash when it returns a non-empty scenarioIdentifier. On a clash a
        /// warning opens: confirming still renames, and cancelling restores the old title.
        /// </summary>
        private void RenameScenario(string newScenarioTitle)
        {
            if (scenarioInfo.DisplayedEntry.data.scenarioContent.meta.title == newScenarioTitle)
                return;
            
            _scenarioTitleToRename = newScenarioTitle;
            
            var popup = _createMenuManager.defaultPopup;
            
            if (!string.IsNullOrEmpty(EchoCreate.scenarios.GetScenarioByTitle(newScenarioTitle).scenarioIdentifier))
            {
                // Without a popup, a clashing title ends here and nothing is uploaded.
                if (popup == null) return;
                popup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningDuplicateScenarioText, true);
                popup.onButtonConfirm += StartScenarioRename;
                popup.onButtonCancel += OnRenameToExistingCanceled;
                return;
            }
            
            if (!string.IsNullOrEmpty(EchoCreate.scenarios.GetTemplateByTitle(newScenarioTitle).scenarioIdentifier))
            {
                
                if (popup == null) return;
                popup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningDuplicateTemplateText, true);
                popup.onButtonConfirm += StartScenarioRename;
                popup.onButtonCancel += OnRenameToExistingCanceled;
                return;
            }
            
            // No title clashes, so the rename goes ahead without asking.
            StartScenarioRename();
        }

        private void StartScenarioRename()
        {
            var scenarioData = scenarioInfo.DisplayedEntry.data;

            // The meta is read out, given the pending title and assigned back into
            // scenarioContent, so the uploaded data carries the new title.
            ScenarioMetaData meta = scenarioData.scenarioContent.meta;
            meta.title = _scenarioTitleToRename;
            scenarioData.scenarioContent.meta = meta;
            
            // Recorded before the upload so OnScenariosDownloadedAfterConceptsEdit can find and
            // reselect this scenario in the concept list.
            SetScenarioBeingUpdated(scenarioData.scenarioIdentifier);
            
            var user = EchoCreate.authentication.currentUser;
            var routine = EchoCreate.scenarios.UploadScenarioRoutine(user, scenarioData);

            var popup = _createMenuManager.defaultPopup;
            if (popup!= null)
            {
                // The popup receives the upload routine, with OnScenarioConceptsEdited as its
                // completion callback.
                popup.OpenForRoutineLocalized(_popupRenameTitle, _popupRenameText, routine, OnScenarioConceptsEdited);
            }

            // Cleared once the routine is handed over, because the new title already lives in
            // scenarioData.
            _scenarioTitleToRename = null;
        }

        private void OnRenameToExistingCanceled()
        {
            _scenarioTitleToRename = null;
            // The info panel's title field goes back to the stored title, since the rename was not
            // applied.
            scenarioInfo.RestoreTitle();
        }

        /// <summary>
        /// Handler for description edits. It follows the rename flow without the clash checks, and
        /// an unchanged description uploads nothing.
        /// </summary>
        private void EditScenarioDescription(string newScenarioDescription)
        {
            var scenarioData = scenarioInfo.DisplayedEntry.data;
            
            ScenarioMetaData meta = scenarioData.scenarioContent.meta;
            var oldDescription = meta.description;
            if (oldDescription == newScenarioDescription) return;
            meta.description = newScenarioDescription;
            scenarioData.scenarioContent.meta = meta;
            
            SetScenarioBeingUpdated(scenarioData.scenarioIdentifier);
            
            var user = EchoCreate.authentication.currentUser;
            var routine = EchoCreate.scenarios.UploadScenarioRoutine(user, scenarioData);

            var popup = _createMenuManager.defaultPopup;
            if (popup!= null)
            {
                popup.OpenForRoutineLocalized(_popupDescriptionTitle, _popupDescriptionText, routine, OnScenarioConceptsEdited);
            }
        }

        public void AddScenario()
        {
            var popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupAddTitle, _popupAddText, true);
                popup.onButtonConfirm += ConfirmAddScenario;
            }
            // Just confirm if popup is not found
            else
            {
                Debug.Log("Popup not found");
                ConfirmAddScenario();
            }
        }
        private void ConfirmAddScenario()
        {
            _onAddScenario.Invoke();
        }

        public void EditScenario()
        {
            var popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupEditTitle, _popupEditText, true);
                popup.onButtonConfirm += ConfirmEditScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmEditScenario();
            }
        }
        /// <summary>
        /// Refuses to open the editor when nothing is displayed or when CheckContentValidity fails.
        /// A failure shows a warning carrying the returned error code, built as plain text rather
        /// than from a localized string. Only a valid scenario is set as EchoCreate's selected
        /// scenario, and that happens before _onEditScenario is raised, so its listeners can read
        /// the scenario there.
        /// </summary>
        private void ConfirmEditScenario()
        {
            var scenarioEntry = scenarioInfo.DisplayedEntry;
            
            if (scenarioEntry == null)
            {
                Debug.LogError("No scenario selected when confirming edit scenario");
                return;
            }

            var data = scenarioEntry.data;

            if (!data.CheckContentValidity(out var errorCode))
            {
                var popup = _createMenuManager.defaultPopup;
                var warningText = $"Corrupt scenario data detected. Please contact Echo support with error code: {errorCode}";
                if (popup != null)
                {
                    popup.OpenWithLocalizedText(_popupWarningTitle, warningText, false);
                }
                return;
            }

            EchoCreate.scenarios.SetSelectedScenario(scenarioEntry.data);

            _onEditScenario.Invoke();
        }
        
        public void ActivateScenario()
        {
            var popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupActivateTitle, _popupActivateText, true);
                popup.onButtonConfirm += ConfirmActivateScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmActivateScenario();
            }
        }
        /// <summary>
        /// A scenario for which IsWithoutInteractiveElements is true needs a second confirmation
        /// through the empty-scenario warning; with no popup, that case publishes nothing. Any
        /// other scenario publishes at once.
        /// </summary>
        private void ConfirmActivateScenario()
        {
            var scenarioData = scenarioInfo.DisplayedEntry.data;
            var popup = _createMenuManager.defaultPopup;

            if (scenarioData.IsWithoutInteractiveElements())
            {
                if (popup != null)
                {
                    popup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningEmptyText, true);
                    popup.onButtonConfirm += PublishScenario;
                }
            }
            else
            {
                PublishScenario();
            }
        }

        private void PublishScenario()
        {
            var scenarioData = scenarioInfo.DisplayedEntry.data;
            // Recorded first, because PublishRoutine is given this same value and
            // OnScenarioPublished searches the live list for it.
            SetScenarioBeingUpdated(scenarioData.scenarioIdentifier);
            
            var user = EchoCreate.authentication.currentUser;
            var routine = EchoCreate.scenarios.PublishRoutine(user, ScenarioBeingUpdated);

            var popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenForRoutineLocalized(_popupActivateTitle, _popupActivatingText, routine, OnScenarioPublished);
            }
        }
        
        /// <summary>
        /// Rebuilds the lists from the loaded data. If the published scenario is among the live
        /// entries, it switches to the live tab and selects that row; otherwise the current tab
        /// stays and no row is selected.
        /// </summary>
        private void OnScenarioPublished(Popup popup)
        {
            popup.Close();

            if (_selectedScenarioEntry.HasValue)
            {
                ResetSelectedScenarioEntry();
            }

            var scenarios = EchoCreate.scenarios.GetLoadedScenarios();
            var templates = EchoCreate.scenarios.GetLoadedScenarioTemplates();
            ReloadScenarioEntries(scenarios, templates);

            // Select live list and select entry
            var found = liveScenarioEntryList.FirstOrDefault(e => e.data.scenarioIdentifier == ScenarioBeingUpdated);
            if (found != null)
            {
                _liveToggle.isOn = true;
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }

        public void DeactivateScenario()
        {
            var popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupDeactivateTitle, _popupDeactivateText, true);
                popup.onButtonConfirm += OnDeactivateScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                OnDeactivateScenario();
            }
        }
        /// <summary>
        /// An unpublished displayed entry is handled as a template: its data is uploaded as a
        /// scenario under the same identifier, and the template with that identifier is deleted. A
        /// published entry is unpublished instead. Both paths end in
        /// OnScenariosDownloadedAfterDeActivation.
        /// </summary>
        private void OnDeactivateScenario()
        {
            var scenarioData = scenarioInfo.DisplayedEntry.data;
            var popup = _createMenuManager.defaultPopup;

            if (!scenarioData.published)
            {
                var conceptData = scenarioData;
                SetScenarioBeingUpdated(conceptData.scenarioIdentifier);
                var routine = ScenarioDeTemplatingRoutine(scenarioData.scenarioIdentifier, conceptData);
                
                if (popup != null)
                {
                    popup.OpenForRoutineLocalized(_popupDeactivateTitle, _popupDeactivatingTemplateText, routine, OnScenariosDownloadedAfterDeActivation);
                }
                return;
            }

            SetScenarioBeingUpdated(scenarioData.scenarioIdentifier);

            var user = EchoCreate.authentication.currentUser;
            var unPublishRoutine = EchoCreate.scenarios.UnPublishRoutine(user, ScenarioBeingUpdated);
            
            if (popup != null)
            {
                popup.OpenForRoutineLocalized(_popupDeactivateTitle, _popupDeactivatingScenarioText, unPublishRoutine, OnScenariosDownloadedAfterDeActivation);
            }
        }
        
        /// <summary>
        /// The upload comes before the deletion, so the content exists as a scenario before its
        /// template copy is removed.
        /// </summary>
        private IEnumerator ScenarioDeTemplatingRoutine(string templateIdentifier, ScenarioData conceptData)
        {
            var user = EchoCreate.authentication.currentUser;
            yield return EchoCreate.scenarios.UploadScenarioRoutine(user, conceptData);
            yield return EchoCreate.scenarios.DeleteTemplateRoutine(user, templateIdentifier);
        }

        /// <summary>
        /// After deactivation the scenario is expected among the concepts. When it is found, the
        /// concept tab is switched on, notifying its listeners, and its row is selected.
        /// </summary>
        private void OnScenariosDownloadedAfterDeActivation(Popup popup)
        {
            popup.Close();

            if (_selectedScenarioEntry.HasValue)
            {
                ResetSelectedScenarioEntry();
            }

            var scenarios = EchoCreate.scenarios.GetLoadedScenarios();
            var templates = EchoCreate.scenarios.GetLoadedScenarioTemplates();
            ReloadScenarioEntries(scenarios, templates);

            var found = conceptScenarioEntryList.FirstOrDefault(e => e.data.scenarioIdentifier == ScenarioBeingUpdated);
            if (found != null)
            {
                _conceptToggle.isOn = true;
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }

        public void DuplicateScenario()
        {
            var popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupDuplicateTitle, _popupDuplicateText, true);
                popup.onButtonConfirm += ConfirmDuplicateScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmDuplicateScenario();
            }
        }
        /// <summary>
        /// Makes a copy under a new identifier; Guid format "N" gives 32 hex digits without
        /// hyphens. The title needs the localized suffix, which loads asynchronously, so the
        /// remaining work runs in OnLocaleLoaded once that completes.
        /// </summary>
        private void ConfirmDuplicateScenario()
        {
            var scenarioData = scenarioInfo.DisplayedEntry.data;
            var duplicateScenarioData = scenarioData;
            duplicateScenarioData.scenarioIdentifier = Guid.NewGuid().ToString("N");
            // A copy is a concept; a live one is published only after its own confirmation.
            duplicateScenarioData.published = false;
            
            _formatCopy.GetLocalizedStringAsync().Completed += OnLocaleLoaded;

            void OnLocaleLoaded(AsyncOperationHandle<string> operation)
            {
                // With the title "Safety briefing" and the suffix " (copy)", the format "{0}
                // (copy)" yields "Safety briefing (copy)". Any brace in the localized text is read
                // by string.Format as format syntax.
                var formatCopy = "{0}" + operation.Result;
                duplicateScenarioData.scenarioContent.meta.title = string.Format(formatCopy, scenarioData.scenarioContent.meta.title);

                // The new identifier is recorded, so the concept list afterwards selects the copy
                // rather than the original.
                SetScenarioBeingUpdated(duplicateScenarioData.scenarioIdentifier);

                var routine = DuplicateScenarioRoutine(scenarioData.scenarioIdentifier, duplicateScenarioData);

                var popup = _createMenuManager.defaultPopup;
                if (popup != null)
                {
                    popup.OpenForRoutineLocalized(_popupDuplicateTitle, _popupDuplicatingText, routine, OnScenarioDuplicated);
                }
            }
        }
        
        /// <summary>
        /// Uploads the copy first. Then, if the original has valid creation data, it uploads that
        /// data again under the copy's identifier; without it, the routine stops after the scenario
        /// upload.
        /// </summary>
        private IEnumerator DuplicateScenarioRoutine(string originalScenarioIdentifier, ScenarioData duplicateScenarioData)
        {
            var user = EchoCreate.authentication.currentUser;
            yield return EchoCreate.scenarios.UploadScenarioRoutine(user, duplicateScenarioData);

            var hasArOrigin = EchoCreate.scenarios.GetCreationDataByIdentifier(originalScenarioIdentifier);
            if(!hasArOrigin.IsValid()) yield break;
            
            var duplicateArCreationData = hasArOrigin;
            duplicateArCreationData.scenarioIdentifier = duplicateScenarioData.scenarioIdentifier;

            yield return EchoCreate.scenarios.UploadCreationDataRoutine(user, duplicateArCreationData);
        }
        
        /// <summary>
        /// A duplicate ends the same way as a rename: the concept tab is shown and the copy is
        /// selected.
        /// </summary>
        private void OnScenarioDuplicated(Popup popup)
        {
            OnScenariosDownloadedAfterConceptsEdit(popup);
        }

        /// <summary>
        /// The two downloads run one after another, scenarios first, then creation data. The
        /// callback runs only after both finish and may be null.
        /// </summary>
        private IEnumerator RefreshScenariosAndCreationDataRoutine(Action callback)
        {
            var user = EchoCreate.authentication.currentUser;
            yield return EchoCreate.scenarios.DownloadScenariosRoutine(user, ScenarioDownloadOptions.Default);
            yield return EchoCreate.scenarios.DownloadCreationDataRoutine(user);
            callback?.Invoke();
        }

        public void DeleteScenario()
        {
            var popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupDeleteTitle, _popupDeleteText, true);
                popup.onButtonConfirm += ConfirmDeleteScenario;    
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmDeleteScenario();
            }
        }
        private void ConfirmDeleteScenario()
        {
            // Set to an empty string rather than an identifier, since OnScenarioDeleted reselects
            // nothing.
            SetScenarioBeingUpdated(string.Empty);
            
            var routine = ScenarioDeletionRoutine();
            
            var popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenForRoutineLocalized(_popupDeleteTitle, _popupDeletingText, routine, OnScenarioDeleted);
            }
        }
        
        /// <summary>
        /// As an iterator, this body runs only when the popup steps through it. DisplayedEntry is
        /// read at that point and again after the assistant step, so the panel must keep showing
        /// the scenario being deleted until the routine ends. Creation data is deleted only when
        /// the loaded creation data holds an entry with the deleted identifier.
        /// </summary>
        private IEnumerator ScenarioDeletionRoutine()
        {
            // First, delete assistants of each AI in routine
            var aiCharacters = scenarioInfo.DisplayedEntry.data.scenarioContent.aiCharacters;
            // The assistant step is skipped when the character list is null or empty.
            if(aiCharacters != null && aiCharacters.Count > 0)
                yield return EchoCreate.ai.DeleteAssistantsOfAICharacters(aiCharacters);
                
            // Then, delete the scenario and, if exists, the associated AR data themselves
            var user = EchoCreate.authentication.currentUser;
            var scenarioIdentifier = scenarioInfo.DisplayedEntry.data.scenarioIdentifier;
            yield return EchoCreate.scenarios.DeleteScenarioRoutine(user, scenarioIdentifier);

            var loadedCreationData = EchoCreate.scenarios.GetLoadedScenarioCreationData();
            if(loadedCreationData.Length == 0) yield break;
            
            var foundAr = loadedCreationData.FirstOrDefault(data => data.scenarioIdentifier == scenarioIdentifier);
            // FirstOrDefault yields a default value when nothing matches; a null
            // scenarioIdentifier marks that case and ends the routine.
            if (foundAr.scenarioIdentifier == null) yield break;

            yield return EchoCreate.scenarios.DeleteCreationDataRoutine(user, scenarioIdentifier);
        }

        private void OnScenarioDeleted(Popup popup)
        {
            popup.Close();

            // The deleted scenario's row and info are gone with it.
            if (_selectedScenarioEntry.HasValue)
            {
                ResetSelectedScenarioEntry();
            }
            // The info panel is hidden as well, leaving the no-scenario object shown.
            ResetSelectedScenarioDisplay();
            
            var scenarios = EchoCreate.scenarios.GetLoadedScenarios();
            var templates = EchoCreate.scenarios.GetLoadedScenarioTemplates();
            ReloadScenarioEntries(scenarios, templates);
            
            // After a delete the concept list is shown with its tab, whichever tab was active before.
            _conceptToggle.SetIsOnWithoutNotify(true);
            // SetIsOnWithoutNotify keeps the toggle's listeners silent, so the concept filter is
            // applied explicitly here.
            _scenarioList.FilterScenarioListByConcept(true);
        }

        public void TemplateScenario()
        {
            var popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupTemplateTitle, _popupTemplateText, true);
                popup.onButtonConfirm += ConfirmTemplateScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmTemplateScenario();
            }
        }
        /// <summary>
        /// Only a scenario with at least one interactable or AI character can become a template;
        /// any other gets a warning and stops. The template keeps the original's identifier, so
        /// both ScenarioBeingUpdated and the lookup in OnScenarioTemplated use that identifier.
        /// </summary>
        private void ConfirmTemplateScenario()
        {
            var scenarioData = scenarioInfo.DisplayedEntry.data;
            
            var newPopup = _createMenuManager.defaultPopup;
            if (scenarioData.scenarioContent.interactables.Count == 0 && scenarioData.scenarioContent.aiCharacters.Count == 0)
            {
                if (newPopup != null)
                {
                    newPopup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningTemplateText, false);
                }
                return;
            }

            var templateData = scenarioData;
            // Templates are never live, so deactivating one turns it back into a concept.
            templateData.published = false;
            _formatTemplate.GetLocalizedStringAsync().Completed += OnLocaleLoaded;

            void OnLocaleLoaded(AsyncOperationHandle<string> operation)
            {
                var formatCopy = "{0}" + operation.Result;
                // Builds the title the same way as for duplicates, with the _formatTemplate
                // suffix.
                templateData.scenarioContent.meta.title = string.Format(formatCopy, scenarioData.scenarioContent.meta.title);

                SetScenarioBeingUpdated(templateData.scenarioIdentifier);

                var routine = ScenarioTemplatingRoutine(scenarioData.scenarioIdentifier, templateData);
                
                if (newPopup != null)
                {
                    newPopup.OpenForRoutineLocalized(_popupTemplateTitle, _popupTemplatingText, routine, OnScenarioTemplated);
                }
            }
        }
        
        /// <summary>
        /// Uploads the template first and then deletes the original scenario, moving the content
        /// from scenarios to templates under one identifier.
        /// </summary>
        private IEnumerator ScenarioTemplatingRoutine(string originalIdentifier, ScenarioData templateData)
        {
            var user = EchoCreate.authentication.currentUser;
            yield return EchoCreate.scenarios.UploadTemplateRoutine(user, templateData);
            yield return EchoCreate.scenarios.DeleteScenarioRoutine(user, originalIdentifier);
        }
        
        /// <summary>
        /// When the templated scenario is found among the templates, the template tab is switched
        /// on, notifying its listeners, and its row is selected.
        /// </summary>
        private void OnScenarioTemplated(Popup popup)
        {
            popup.Close();

            if (_selectedScenarioEntry.HasValue)
            {
                ResetSelectedScenarioEntry();
            }

            var scenarios = EchoCreate.scenarios.GetLoadedScenarios();
            var templates = EchoCreate.scenarios.GetLoadedScenarioTemplates();
            ReloadScenarioEntries(scenarios, templates);

            // Select template list and select entry
            var found = templateScenarioEntryList.FirstOrDefault(e => e.data.scenarioIdentifier == ScenarioBeingUpdated);
            if (found != null)
            {
                _templateToggle.isOn = true;
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }

        private void OnScenarioConceptsEdited(Popup popup)
        {
            OnScenariosDownloadedAfterConceptsEdit(popup);
        }

        /// <summary>
        /// Shared completion for renames, description edits and duplicates. It switches silently to
        /// the concept tab, applies the filter by hand, and selects the updated scenario if it is
        /// among the concepts.
        /// </summary>
        private void OnScenariosDownloadedAfterConceptsEdit(Popup popup)
        {
            popup.Close();

            if (_selectedScenarioEntry.HasValue)
            {
                ResetSelectedScenarioEntry();
            }

            var scenarios = EchoCreate.scenarios.GetLoadedScenarios();
            var templates = EchoCreate.scenarios.GetLoadedScenarioTemplates();
            ReloadScenarioEntries(scenarios, templates);

            _conceptToggle.SetIsOnWithoutNotify(true);
            _scenarioList.FilterScenarioListByConcept(true);

            var found = conceptScenarioEntryList.FirstOrDefault(e => e.data.scenarioIdentifier == ScenarioBeingUpdated);
            if (found != null)
            {
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }

        /// <summary>
        /// Only writer of ScenarioBeingUpdated here apart from its public setter and OnDisable.
        /// </summary>
        private void SetScenarioBeingUpdated(string scenarioIdentifier)
        {
            ScenarioBeingUpdated = scenarioIdentifier;
        }
        #endregion
    }
}
