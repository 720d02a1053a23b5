using System;
using System.Linq;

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
        /// <summary>
        /// The model the interactable belongs to; empty when it can be placed in any model.
        /// </summary>
        public string modelIdentifier;
        public InteractableContent interactableContent;

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(interactableIdentifier);
        }

        public bool HasParameters()
        {
            return interactableContent?.parameters != null && interactableContent.parameters.Count > 0;
        }

        /// <summary>
        /// True when at least one of its parameters can be set in the editor.
        /// </summary>
        public bool IsConfigurable()
        {
            return HasParameters() && interactableContent.parameters.Any(ParameterUtility.GetConfigurable);
        }
    }
}
