using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// The graph canvas of the scenario editor: its nodes, the selected one, and the builder that
    /// keeps the graph's data.
    /// </summary>
    public class CreateNodeEditor : MonoBehaviour
    {
        public readonly CreateNodeBuilder builder = new CreateNodeBuilder();

        public CreateNodeBase SelectedNode { get; private set; }

        public void SetSelectedNode(CreateNodeBase node)
        {
            SelectedNode = node;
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
