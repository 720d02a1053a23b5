/*
 * Builds and holds the entries that the scenario editor offers for creating things.
 * RefreshDataEntries empties three lists and then refills them. The scenario tool list gets one
 * default relation link entry. The AI character list gets one default entry per enabled character
 * type. The general list gets one relation link entry per spider and one entry per AI character in
 * the selected scenario, plus one per loaded interactable. GetDataEntry searches only the general
 * list, while the scenario tool and AI character getters search their own lists.
 */
using Echo.AI;
using Echo.Scenario;
using System.Collections.Generic;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// Manages scenario editor data entries.
    /// </summary>
    public class CreateDataEntryManager : DataEntryManager
    {
        [Header("Scenario Tools")]
        [SerializeField]
        private Texture2D _spiderIcon;

        /// <summary>
        /// A list of create data entries.
        /// </summary>
        private readonly List<CreateDataEntry> _createDataEntries = new List<CreateDataEntry>();

        /// <summary>
        /// A list of scenario tool data entries.
        /// </summary>
        private readonly List<CreateDataEntry> _scenarioToolDataEntries = new List<CreateDataEntry>();

        /// <summary>
        /// A list of ai character data entries.
        /// </summary>
        private readonly List<CreateDataEntry> _aiCharacterDataEntries = new List<CreateDataEntry>();

        /// <summary>
        /// Refreshes all data entries.
        /// </summary>
        public void RefreshDataEntries()
        {
            // Clearing must come first because every loader only appends, so without it each
            // refresh would duplicate all entries.
            ClearDataEntries();
            LoadDefaultScenarioToolCreateDataEntries();
            LoadDefaultAICharacterCreateDataEntries();
            // These two loaders read EchoCreate.scenarios.SelectedScenario, so they depend on a
            // scenario having been selected before the refresh.
            LoadScenarioToolCreateDataEntries();
            LoadAICharacterCreateDataEntries();
            LoadInteractableCreateDataEntries();
        }

        /// <summary>
        /// Clears the data entry list.
        /// </summary>
        public void ClearDataEntries()
        {
            _createDataEntries.Clear();
            _scenarioToolDataEntries.Clear();
            _aiCharacterDataEntries.Clear();
        }

        /// <summary>
        /// Gets a scenario entry based on the given identifier.
        /// </summary>
        /// <param name="identifier">
        /// A unique name or save file path to identify the data entry.
        /// </param>
        /// <returns></returns>
        public CreateDataEntry GetDataEntry(string identifier)
        {
            // Find returns the first match, or null if none. Default tool and character entries
            // live in the other lists, so they are never found here.
            return _createDataEntries.Find(entry => entry.Identifier == identifier);
        }

        /// <summary>
        /// Gets a scenario tool create data entry.
        /// </summary>
        /// <param name="tool">The tool to get scenario data for.</param>
        /// <returns>A create data entry for the scenario tool.</returns>
        public CreateDataEntry GetScenarioToolDataEntry(ScenarioTool tool)
        {
            // ADD_RELATION_LINK is the only tool with an entry; every other tool yields null.
            switch (tool)
            {
                case ScenarioTool.ADD_RELATION_LINK:
                    // Searches only the scenario tool list, so this returns null unless the
                    // default relation link entry carries this identifier.
                    return _scenarioToolDataEntries.Find(entry => entry.Identifier == "1f0cdd48fe104c74b75e3f227e205c87");  
                default:
                    return null;
            }
        }

        public CreateDataEntry GetAICharacterDataEntry(AICharacterType characterType)
        {
            // Only types in AICharacterCreateData.enabledCharacterTypes get a default entry, so
            // other types fall through to the null return.
            string identifier = AICharacterCreateData.GetDefaultIdentifier(characterType);

            foreach (var dataEntry in _aiCharacterDataEntries)
            {
                if (dataEntry.Identifier == identifier)
                {
                    return dataEntry;
                }
            }

            return null;
        }

        private void LoadInteractableCreateDataEntries()
        {
            IEnumerable<InteractableCreateData> createData = EchoCreate.interactables.GetLoadedCreationData();

            foreach (var createDataLoop in createData)
            {
                var interactableCreateData = createDataLoop;

                InteractableData interactableData = EchoCreate.interactables.GetInteractableByIdentifier(
                    interactableCreateData.interactableIdentifier);

                // An empty identifier on the looked-up interactable counts as not found; the entry
                // is logged and skipped rather than added.
                if (string.IsNullOrEmpty(interactableData.interactableIdentifier))
                {
                    Debug.LogError($"Failed to find interactable data for {interactableCreateData.interactableIdentifier}");
                    continue;
                }

                Texture2D thumbnail = EchoCreate.images.GetTexture(
                    interactableData.interactableContent.imageFileName
                );

                // This is the entry's first title assignment, and the title setter fires
                // TitleChanged only when a previous title existed, so no event is raised here.
                InteractableCreateDataEntry createDataEntry = new InteractableCreateDataEntry
                {
                    title = interactableData.interactableContent.title,
                    data = interactableCreateData,
                    thumbnail = thumbnail
                };

                _createDataEntries.Add(createDataEntry);
            }
        }

        /// <summary>
        /// Loads all scenario tool models from the creation data.
        /// </summary>
        private void LoadScenarioToolCreateDataEntries()
        {
            var selectedScenario = EchoCreate.scenarios.SelectedScenario;

            // Load spider data
            var scenarioData = EchoCreate.scenarios.GetCreationDataByIdentifier(selectedScenario.scenarioIdentifier);

            foreach (var spiderData in scenarioData.scenarioContent.spiders)
            {
                // Each spider's own title and identifier go into the create data, not into the
                // entry.
                var createData = new RelationLinkCreateData()
                {
                    title = spiderData.spiderContent.title,
                    groupId = -2,
                    spiderIdentifier = spiderData.spiderIdentifier
                };

                var spiderIcon = _spiderIcon;

                // Every spider entry shows the same RelationLinkLabel and spider icon, so entries
                // differ only by the spiderIdentifier in their data. The label is "Relation Link"
                // until the localized string has loaded.
                var dataEntry = new RelationLinkDataEntry()
                {
                    title = CreateDataEntry.RelationLinkLabel,
                    data = createData,
                    thumbnail = spiderIcon
                };

                _createDataEntries.Add(dataEntry);
            }
        }

        /// <summary>
        /// Loads all AI character models from the creation data.
        /// </summary>
        private void LoadAICharacterCreateDataEntries()
        {
            ScenarioData selectedScenario = EchoCreate.scenarios.SelectedScenario;

            var backwardsCompatibleList = Shared.BackwardsCompatability.GetEmptyOrDuplicateList(
                selectedScenario.scenarioContent.aiCharacters);

            foreach (var character in backwardsCompatibleList)
            {
                AICharacterType characterType = character.characterContent.type;
                string name = character.characterContent.name;
                Texture2D thumbnail = GetCharacterIconData(characterType, out AICharacterIcon icon);

                // Scenario characters use the same group -3 as the default character entries built
                // in CreateDefaultAICharacterCreateDataEntry.
                var createData = new AICharacterCreateData()
                {
                    characterIdentifier = character.characterIdentifier,
                    characterType = character.characterContent.type,
                    groupId = -3
                };

                // The title falls back in steps. A non-empty name wins. If the name is empty, the
                // icon's display name is used. If that is also empty, the enum name is used, so a
                // type with no name and no display name shows characterType.ToString().
                var dataEntry = new AICharacterCreateDataEntry()
                {
                    title = string.IsNullOrEmpty(name) ? string.IsNullOrEmpty(icon.displayName) ? characterType.ToString() : icon.displayName : name,
                    data = createData,
                    thumbnail = thumbnail
                };

                _createDataEntries.Add(dataEntry);
            }
        }

        private void LoadDefaultScenarioToolCreateDataEntries()
        {
            // Exactly one default relation link entry is added per refresh.
            var createDataEntry = CreateDefaultSpiderCreateDataEntry();
            _scenarioToolDataEntries.Add(createDataEntry);
        }

        private void LoadDefaultAICharacterCreateDataEntries()
        {
            // Each default entry is given the identifier from GetDefaultIdentifier, which is what
            // GetAICharacterDataEntry later searches for.
            foreach (AICharacterType characterType in AICharacterCreateData.enabledCharacterTypes)
            {
                AICharacterCreateDataEntry dataEntry = CreateDefaultAICharacterCreateDataEntry(characterType);
                _aiCharacterDataEntries.Add(dataEntry);
            }
        }

        private RelationLinkDataEntry CreateDefaultSpiderCreateDataEntry()
        {
            var spiderIcon = _spiderIcon;

            var dataEntry = new RelationLinkDataEntry()
            {
                title = CreateDataEntry.RelationLinkLabel,
                data = RelationLinkCreateData.Default,
                thumbnail = spiderIcon
            };

            return dataEntry;
        }

        private AICharacterCreateDataEntry CreateDefaultAICharacterCreateDataEntry(AICharacterType characterType)
        {
            // The out icon supplies the display name used for the title below; the returned
            // texture becomes the thumbnail.
            Texture2D thumbnail = GetCharacterIconData(characterType, out AICharacterIcon characterIcon);

            var createData = new AICharacterCreateData()
            {
                characterIdentifier = AICharacterCreateData.GetDefaultIdentifier(characterType),
                characterType = characterType,
                groupId = -3
            };
            
            var dataEntry = new AICharacterCreateDataEntry()
            {
                title = string.IsNullOrEmpty(characterIcon.displayName) ? characterType.ToString() : characterIcon.displayName,
                data = createData,
                thumbnail = thumbnail
            };
            
            return dataEntry;
        }
    }
}
