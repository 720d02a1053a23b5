using TMPro;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// A side panel page about the selected node of the scenario editor.
    /// </summary>
    public abstract class CreateInformationPage : MonoBehaviour
    {
        [SerializeField] private ScenarioEditorUIManager _scenarioEditorUIManager;
        [SerializeField] private TMP_Text _title;

        protected ScenarioEditorUIManager ScenarioEditorUIManager => _scenarioEditorUIManager;

        /// <summary>
        /// Shows the selected node's title.
        /// </summary>
        public virtual void Initialize()
        {
            _title.text = _scenarioEditorUIManager.NodeEditor.SelectedNode.DataEntry.title;
        }
    }
}
