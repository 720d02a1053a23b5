using System.Collections.Generic;
using Echo.Scenario;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// A side of a graph node where links to other nodes attach; it keeps the links leaving from it.
    /// </summary>
    public class CreateRelationConnector : MonoBehaviour
    {
        [SerializeField] private ConnectorSide _side;

        private readonly List<RelationCreationData> _relations = new List<RelationCreationData>();
        private ScenarioEditorUIManager _manager;

        public ConnectorSide Side => _side;

        public IReadOnlyList<RelationCreationData> Relations => _relations;

        public void Initialize(ScenarioEditorUIManager manager)
        {
            _manager = manager;
        }

        public void InitializeFromCreationData(RelationCreationData data)
        {
            _relations.Add(data);
        }

        /// <summary>
        /// Takes the links leaving from here out of the graph.
        /// </summary>
        public void ClearRelations()
        {
            foreach (RelationCreationData relation in _relations)
            {
                _manager.NodeEditor.builder.RemoveRelationCreationData(relation);
            }
            _relations.Clear();
        }
    }
}
