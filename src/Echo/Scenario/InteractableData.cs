using System;

namespace Echo.Scenario
{
    /// <summary>
    /// An interactable of the organisation's catalogue. default(InteractableData) stands for "none"
    /// and is not valid.
    /// </summary>
    [Serializable]
    public struct InteractableData
    {
        public string interactableIdentifier;
        public InteractableContent interactableContent;

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(interactableIdentifier);
        }

        public bool HasParameters()
        {
            return interactableContent?.parameters != null && interactableContent.parameters.Count > 0;
        }
    }
}
