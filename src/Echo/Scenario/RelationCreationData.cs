using System;

namespace Echo.Scenario
{
    /// <summary>
    /// A link between two interactables in the scenario editor's node graph.
    /// </summary>
    [Serializable]
    public struct RelationCreationData
    {
        public string parentIdentifier;
        public string childIdentifier;
        /// <summary>
        /// The side of the parent node the link leaves from (a ConnectorSide).
        /// </summary>
        public int parentConnector;
    }
}
