using System.Collections.Generic;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// The graph canvas of the scenario editor: its nodes, the selected one, and the builder that
    /// keeps the graph's data.
    /// </summary>
    public class CreateNodeEditor : MonoBehaviour
    {
        [SerializeField] private CreateNode _nodePrefab;

        public readonly CreateNodeBuilder builder = new CreateNodeBuilder();

        public CreateNodeBase SelectedNode { get; private set; }

        public void SetSelectedNode(CreateNodeBase node)
        {
            SelectedNode = node;
        }

        /// <summary>
        /// Replaces the canvas's nodes with one for each entry; their stored links are restored
        /// once all of them exist.
        /// </summary>
        public void CreateNodes(IEnumerable<CreateDataEntry> entries, ScenarioEditorUIManager manager)
        {
            foreach (CreateNodeBase node in GetComponentsInChildren<CreateNodeBase>())
            {
                Destroy(node.gameObject);
            }

            var nodes = new List<CreateNodeBase>();
            foreach (CreateDataEntry entry in entries)
            {
                CreateNodeBase node = Instantiate(_nodePrefab, transform);
                node.Initialize(entry, manager);
                nodes.Add(node);
            }
            foreach (CreateNodeBase node in nodes)
            {
                node.InitializeFromCreationData();
            }
        }

        /// <summary>
        /// Takes the node off the canvas and its data out of the graph.
        /// </summary>
        public void RemoveNode(CreateNodeBase node)
        {
            if (SelectedNode == node) SelectedNode = null;
            builder.RemoveNode(node.DataEntry.Identifier);
            Destroy(node.gameObject);
        }
    }
}
