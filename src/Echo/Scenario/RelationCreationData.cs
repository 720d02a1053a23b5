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
    }
}
