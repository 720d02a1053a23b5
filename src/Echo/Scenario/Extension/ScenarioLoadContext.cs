using System;

namespace Echo.Scenario.Extension
{
    /// <summary>
    /// How the guide loaded the shared scenario, which the network extensions of its interactables
    /// are aligned with.
    /// </summary>
    [Serializable]
    public class ScenarioLoadContext
    {
        public string scenarioIdentifier;
        public ScenarioPlayMode playMode;
    }
}
