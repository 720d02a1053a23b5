using System;

namespace Echo.Scenario
{
    /// <summary>
    /// What the scenario editor needs to place an interactable: which library group it is in.
    /// </summary>
    [Serializable]
    public struct InteractableCreateData
    {
        public string interactableIdentifier;
        public InteractableCreateContent interactableContent;
    }

    [Serializable]
    public class InteractableCreateContent
    {
        public int groupId;
    }
}
