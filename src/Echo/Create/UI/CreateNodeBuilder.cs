using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// The data of the scenario graph being edited: the links between nodes, where the nodes are,
    /// and the relations (rules) of each node, by the node's identifier.
    /// </summary>
    public class CreateNodeBuilder
    {
        private readonly List<RelationCreationData> _relationCreationData = new List<RelationCreationData>();
        private readonly Dictionary<string, Vector2> _nodePositions = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, List<RelationData>> _relations = new Dictionary<string, List<RelationData>>();

        public void Initialize(ScenarioCreationData creationData)
        {
            _relationCreationData.Clear();
            _nodePositions.Clear();
            _relations.Clear();
            _relationCreationData.AddRange(creationData.scenarioContent.relations);
        }

        public IEnumerable<RelationCreationData> GetRelationCreationDataForParent(string parentIdentifier)
        {
            return _relationCreationData.Where(data => data.parentIdentifier == parentIdentifier).ToArray();
        }

        public void RemoveRelationCreationData(RelationCreationData data)
        {
            _relationCreationData.Remove(data);
        }

        public void UpdateNodePosition(CreateDataEntry entry, Vector2 anchoredPosition)
        {
            _nodePositions[entry.Identifier] = anchoredPosition;
        }

        /// <summary>
        /// Replaces the relation at the index among its node's relations, or adds it as the next one.
        /// </summary>
        public void UpdateRelation(RelationData data, int index)
        {
            List<RelationData> relations = GetRelations(data.relationIdentifier);
            if (index < relations.Count) relations[index] = data;
            else relations.Add(data);
        }

        public List<RelationData> GetRelations(string identifier)
        {
            if (!_relations.TryGetValue(identifier, out List<RelationData> relations))
            {
                _relations[identifier] = relations = new List<RelationData>();
            }
            return relations;
        }

        public void RemoveNode(string identifier)
        {
            _nodePositions.Remove(identifier);
            _relations.Remove(identifier);
        }
    }
}
