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

        /// <summary>
        /// Whether the scenario can be opened in the editor; the error code tells what is missing.
        /// </summary>
        public bool CheckContentValidity(out string errorCode)
        {
            errorCode = scenarioContent == null ? "SCENARIO_CONTENT_MISSING"
                : scenarioContent.interactables == null || scenarioContent.aiCharacters == null ? "SCENARIO_LISTS_MISSING"
                : string.IsNullOrEmpty(modelIdentifier) ? "SCENARIO_MODEL_MISSING" : null;
            return errorCode == null;
        }

        /// <summary>
        /// Match is exact and case-sensitive, as in ScenarioLoadInfo.
        /// </summary>
        public bool IsConversational()
        {
            return scenarioContent.meta.interactionType == "conversational";
        }

        /// <summary>
        /// True when the scenario has neither interactables nor AI characters to interact with.
        /// </summary>
        public bool IsWithoutInteractiveElements()
        {
            return scenarioContent.interactables.Count == 0 && scenarioContent.aiCharacters.Count == 0;
        }
    }
}
