using System;

namespace Echo.Scenario
{
    /// <summary>
    /// What the scenario editor needs to place a relation link.
    /// </summary>
    [Serializable]
    public struct RelationLinkCreateData
    {
        public string title;
        public int groupId;
        public string spiderIdentifier;

        /// <summary>
        /// The library's relation link tool, in the Scenario Tools group.
        /// </summary>
        public static RelationLinkCreateData Default => new() { groupId = -2, spiderIdentifier = "1f0cdd48fe104c74b75e3f227e205c87" };
    }
}
