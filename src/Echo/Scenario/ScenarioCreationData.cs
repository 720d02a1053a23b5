using System;

namespace Echo.Scenario
{
    /// <summary>
    /// What the scenario editor keeps of a scenario beside the scenario itself.
    /// </summary>
    [Serializable]
    public struct ScenarioCreationData
    {
        public string scenarioIdentifier;

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(scenarioIdentifier);
        }
    }
}
