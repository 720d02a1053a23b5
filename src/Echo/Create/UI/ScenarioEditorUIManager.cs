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

        public CreateDataEntryManager DataEntries => _dataEntries;

        /// <summary>
        /// The group of the nodes' toggles, so one node is selected at a time.
        /// </summary>
        public ToggleGroup ToggleGroup => _toggleGroup;

        public CreateNodeEditor NodeEditor => _nodeEditor;

        public CreateRelationEditor RelationEditor => _relationEditor;

        private void OnEnable()
        {
            string scenarioIdentifier = EchoCreate.scenarios.SelectedScenario.scenarioIdentifier;
            _nodeEditor.builder.Initialize(EchoCreate.scenarios.GetCreationDataByIdentifier(scenarioIdentifier));
            _dataEntries.RefreshDataEntries();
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
