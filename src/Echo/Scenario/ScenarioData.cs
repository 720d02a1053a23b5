using System;

namespace Echo.Scenario
{
    /// <summary>
    /// A scenario of the organisation. default(ScenarioData) stands for "none".
    /// </summary>
    [Serializable]
    public struct ScenarioData
    {
        public string scenarioIdentifier;
        public string modelIdentifier;
        public bool published;
        /// <summary>
        /// UTC, formatted "dd-MM-yyyy HH:mm".
        /// </summary>
        public string lastUpdated;
        public ScenarioContent scenarioContent;
    }
}
