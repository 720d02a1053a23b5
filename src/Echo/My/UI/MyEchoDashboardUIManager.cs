/*
 * Runs the user's scenario dashboard. It builds scenarioList from the loaded scenarios of the
 * INDIVIDUAL tier, pairing each with its model's title and thumbnail, an icon for its first
 * character, and a local timestamp. It then has the tile list refill from it. Deletion records the
 * entry as selected and asks for confirmation in the menu's popup. It then hands the popup a
 * routine that deletes the scenario's assistants and then the scenario. On completion the popup
 * closes, the entry leaves scenarioList and the tiles are rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Echo.AI;
using Echo.Create.UI;
using Echo.Scenario;
using Echo.Shared;
using UnityEngine;
using UnityEngine.Localization;


namespace Echo.My.UI
{
    public class MyEchoDashboardUIManager : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private MyEchoScenarioTileList _scenarioTileList;

        [Header("Resources")]
        [SerializeField] private AICharacterIcon[] _characterIcons;
        [SerializeField] private Sprite _defaultCharacterIcon;

        [Header("Localization Strings")]
        [SerializeField] private LocalizedString _popupDeleteTitle;
        [SerializeField] private LocalizedString _popupDeleteText;
        [SerializeField] private LocalizedString _popupDeletingText;

        private MyEchoMenuManager _menuManager;
        private MyEchoScenarioListEntry _selectedScenarioEntry;
        /// <summary>
        /// Rebuilt from scratch on each load, and trimmed by one entry after each completed
        /// deletion.
        /// </summary>
        public readonly List<AICharacterScenarioEntry> scenarioList = new();

        private void Awake()
        {
            _menuManager = GetComponentInParent<MyEchoMenuManager>();
        }

        public void SetSelectedScenario(MyEchoScenarioListEntry listEntry)
        {
            _selectedScenarioEntry = listEntry;
        }

        public void DeleteScenario(MyEchoScenarioListEntry listEntry)
        {
            // Check if the selected entry is not the currently selected one
            if (_selectedScenarioEntry != listEntry)
            {
                Debug.LogWarning("The scenario entry to delete is not the selected one. Setting it to " + listEntry.EntryData.data.scenarioContent.meta.title + ",");
                // The confirmation handler, the deletion routine and the completion callback all
                // read _selectedScenarioEntry rather than a parameter, so it must point at the
                // entry being deleted.
                _selectedScenarioEntry = listEntry;
            }

            // Look for popup
            Popup popup = _menuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupDeleteTitle, _popupDeleteText, closeable: true);
                // The popup clears its handlers on each opening, so the handler runs once a request.
                popup.onButtonConfirm += ConfirmDeleteScenario;
            }
            // Fall back in case popup is not found
            else
            {
                Debug.Log("Popup not found");
                ConfirmDeleteScenario();
            }
        }

        private void ConfirmDeleteScenario()
        {
            IEnumerator coroutine = ScenarioDeletionRoutine();
            // OnDeletionComplete receives the popup as its argument and closes it.
            _menuManager.defaultPopup.OpenForRoutineLocalized(_popupDeleteTitle, _popupDeletingText, coroutine, OnDeletionComplete);
        }

        private void OnDeletionComplete(Popup popup)
        {
            popup.Close();
            // The entry's data is removed by equality, and the tiles are rebuilt from the
            // shortened list.
            scenarioList.Remove(_selectedScenarioEntry.EntryData);
            _scenarioTileList.FillScenarioList();
        }

        private IEnumerator ScenarioDeletionRoutine()
        {
            ScenarioData scenario = _selectedScenarioEntry.EntryData.data;
            List<AICharacterData> aiCharacters = scenario.scenarioContent.aiCharacters;

            // The assistants of the scenario's AI characters are deleted before the scenario
            // itself, while the scenario data is still at hand.
            yield return MyEcho.ai.DeleteAssistantsOfAICharacters(aiCharacters);

            UserInOrganization user = MyEcho.authentication.currentUser;
            string scenarioId = scenario.scenarioIdentifier;

            yield return MyEcho.scenarios.DeleteScenarioRoutine(user, scenarioId);
        }

        public void LoadScenarioList()
        {
            LoadModelAndScenarioThumbnails();
            ShowScenarioList();
        }

        private void ShowScenarioList()
        {
            _scenarioTileList.FillScenarioList();
        }

        private void LoadModelAndScenarioThumbnails()
        {
            // When no scenarios are loaded, scenarioList keeps its previous contents and the tile
            // list is still refilled from it.
            if (MyEcho.scenarios.HasLoadedScenarios)
            {
                LoadScenarioEntries();
            }
        }

        private void LoadScenarioEntries()
        {
            // Clearing first stops repeated loads from duplicating entries.
            scenarioList.Clear();
            ScenarioData[] scenarios = MyEcho.scenarios.GetLoadedScenarios();
            ModelData[] models = MyEcho.models.loadedModels;

            // Only scenarios whose subscription tier is INDIVIDUAL are listed.
            foreach (ScenarioData scenario in Enumerable.Where(scenarios, static scenario => scenario.scenarioContent.meta.subscription == SubscriptionTier.INDIVIDUAL))
            {
                // Returns the first model with an identical identifier, or default(ModelData) when
                // none matches.
                ModelData GetModelInfoForScenario(ScenarioData info)
                {
                    for (int i = 0; i < models.Length; i++)
                    {
                        if (info.modelIdentifier == models[i].modelIdentifier)
                        {
                            return models[i];
                        }
                    }

                    return default;
                }

                Sprite GetCharacterIconForScenario(ScenarioData info)
                {
                    // The icon is taken from the first AI character only; a scenario with no
                    // characters gets the default icon.
                    if (info.scenarioContent.aiCharacters.Count == 0)
                    {
                        return _defaultCharacterIcon;
                    }
                    AICharacterType type = info.scenarioContent.aiCharacters[0].characterContent.type;
                    // The first icon entry with a matching type wins, and an unmatched type gets
                    // the default icon.
                    for (int i = 0; i < _characterIcons.Length; i++)
                    {
                        if (_characterIcons[i].type == type)
                        {
                            return _characterIcons[i].icon;
                        }
                    }

                    return _defaultCharacterIcon;
                }

                ModelData modelInfo = GetModelInfoForScenario(scenario);
                Sprite avatarIcon = GetCharacterIconForScenario(scenario);
                Texture2D thumbnail = MyEcho.images.GetTexture(modelInfo.modelContent.imageFileName);

                // The stamp must be day-month-year with a 24-hour time, or ParseExact throws; the
                // null provider means the current culture. The parsed value has an unspecified
                // kind, which ToLocalTime treats as UTC, so 14:30 becomes 16:30 in a zone two
                // hours ahead of UTC.
                DateTime date = DateTime.ParseExact(scenario.lastUpdated, "dd-MM-yyyy HH:mm", null);
                string localDateString = date.ToLocalTime().ToString("dd-MM-yyyy HH:mm");

                scenarioList.Add(new AICharacterScenarioEntry
                {
                    data = scenario,
                    modelName = modelInfo.modelContent.title,
                    thumbnail = thumbnail,
                    avatarIcon = avatarIcon,
                    date = localDateString
                });
            }
        }
    }
}
