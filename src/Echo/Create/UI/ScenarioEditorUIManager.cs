using System.Linq;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// The scenario editor: when it opens on the selected scenario it builds the catalogue of
    /// creatable things and loads the scenario's graph; it holds the node and relation editors and
    /// switches the library's side panel for the selected node.
    /// </summary>
    public class ScenarioEditorUIManager : MonoBehaviour
    {
        [SerializeField] private CreateDataEntryManager _dataEntries;
        [SerializeField] private ToggleGroup _toggleGroup;
        [SerializeField] private CreateNodeEditor _nodeEditor;
        [SerializeField] private CreateRelationEditor _relationEditor;
        [SerializeField] private CreateLibraryUIManager _libraryUIManager;
        [SerializeField] private CreateMediaBrowserUIManager _mediaBrowser;

        public CreateDataEntryManager DataEntries => _dataEntries;

        /// <summary>
        /// The group of the nodes' toggles, so one node is selected at a time.
        /// </summary>
        public ToggleGroup ToggleGroup => _toggleGroup;

        public CreateNodeEditor NodeEditor => _nodeEditor;

        public CreateRelationEditor RelationEditor => _relationEditor;

        private void Awake()
        {
            // Closing the media browser lists the uploaded files again in the relations' media fields.
            _mediaBrowser.Closed += _libraryUIManager.RelationLinkPage.OnMediaBrowserExited;
        }

        private void OnEnable()
        {
            ScenarioData scenario = EchoCreate.scenarios.SelectedScenario;
            ScenarioCreationData creationData = EchoCreate.scenarios.GetCreationDataByIdentifier(scenario.scenarioIdentifier);
            _nodeEditor.builder.Initialize(creationData);
            _dataEntries.RefreshDataEntries();

            // The scenario's nodes: its relation links, AI characters and interactables, as the catalogue lists them.
            var identifiers = creationData.scenarioContent.spiders.Select(spider => spider.spiderIdentifier)
                .Concat(scenario.scenarioContent.aiCharacters.Select(character => character.characterIdentifier))
                .Concat(scenario.scenarioContent.interactables.Select(interactable => interactable.interactableIdentifier));
            _nodeEditor.CreateNodes(identifiers.Select(_dataEntries.GetDataEntry).Where(entry => entry != null), this);
        }

        public void OpenMediaBrowser()
        {
            _mediaBrowser.Open();
        }

        public void OpenInteractableInformationPage(bool selected)
        {
            _libraryUIManager.OpenInteractableInformationPage(selected);
        }

        public void OpenRelationLinkInformationPage(bool selected)
        {
            _libraryUIManager.OpenRelationLinkInformationPage(selected);
        }

        public void OpenCharacterInformationPage(bool selected)
        {
            _libraryUIManager.OpenCharacterInformationPage(selected);
        }
    }
}
