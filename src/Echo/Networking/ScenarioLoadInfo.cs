/*
 * Plain data describing a scenario to load; IsConversational is true only when interactionType is
 * exactly "conversational", compared case-sensitively.
 */
using Echo.Scenario;

namespace Echo.Networking
{
    public struct ScenarioLoadInfo
    {
        public string scenarioIdentifier;
        public string scenarioTitle;
        public string scenarioIntroText;
        public string interactionType;
        public bool usesAICharacters;
        public ModelData model;
        public ScenarioPlayMode playMode;

        public bool IsConversational() => interactionType == "conversational";
    }
}
