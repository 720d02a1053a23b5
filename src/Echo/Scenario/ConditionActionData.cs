using System;

namespace Echo.Scenario
{
    /// <summary>
    /// What a relation does once its conditions hold: set a parameter of an interactable.
    /// </summary>
    [Serializable]
    public struct ConditionActionData
    {
        public string interactableIdentifier;
        public string parameterTitle;
        public string value;
    }
}
