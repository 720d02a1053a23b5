using Echo.Scenario;

namespace Echo.Create.UI
{
    /// <summary>
    /// A library entry that places an interactable.
    /// </summary>
    public class InteractableCreateDataEntry : CreateDataEntry
    {
        public InteractableCreateData data;

        public override string Identifier => data.interactableIdentifier;
    }
}
