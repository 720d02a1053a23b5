using Echo.Scenario;

namespace Echo.Create.UI
{
    /// <summary>
    /// A library entry that places a relation link.
    /// </summary>
    public class RelationLinkDataEntry : CreateDataEntry
    {
        public RelationLinkCreateData data;

        public override string Identifier => data.spiderIdentifier;
    }
}
