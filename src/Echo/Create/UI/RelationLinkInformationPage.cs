using System.Linq;
using Echo.Scenario;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// The side panel page about a selected node of a relation link: a row for each of the link's
    /// relations in the graph, where its conditions and actions are edited.
    /// </summary>
    public class RelationLinkInformationPage : CreateInformationPage
    {
        [SerializeField] private RelationListEntry _relationEntryPrefab;
        [SerializeField] private Transform _relationsList;

        public override void Initialize()
        {
            base.Initialize();
            foreach (RelationListEntry row in _relationsList.GetComponentsInChildren<RelationListEntry>())
            {
                // Hidden at once, so the new rows are numbered without the old ones.
                row.gameObject.SetActive(false);
                Destroy(row.gameObject);
            }

            CreateNodeBuilder builder = ScenarioEditorUIManager.NodeEditor.builder;
            string identifier = ScenarioEditorUIManager.NodeEditor.SelectedNode.DataEntry.Identifier;
            RelationCreationData[] links = builder.GetRelationCreationDataForParent(identifier).ToArray();
            foreach (RelationData relation in builder.GetRelations(identifier).ToArray())
            {
                Instantiate(_relationEntryPrefab, _relationsList).Initialize(ScenarioEditorUIManager, links, relation);
            }
        }

        /// <summary>
        /// Lists the uploaded files again in the media fields of the rows.
        /// </summary>
        public void OnMediaBrowserExited()
        {
            foreach (RelationListEntry row in _relationsList.GetComponentsInChildren<RelationListEntry>(true))
            {
                row.OnMediaBrowserExited();
            }
        }
    }
}
