using System;
using System.Collections.Generic;

namespace Echo.Scenario
{
    /// <summary>
    /// What the scenario editor keeps of a scenario beside the scenario itself.
    /// </summary>
    [Serializable]
    public struct ScenarioCreationData
    {
        public string scenarioIdentifier;
        public ScenarioCreationContent scenarioContent;

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(scenarioIdentifier);
        }
    }

    /// <summary>
    /// The scenario's relation links (spiders) and the links between the nodes of its graph.
    /// </summary>
    [Serializable]
    public class ScenarioCreationContent
    {
        public List<SpiderData> spiders = new();
        public List<RelationCreationData> relations = new();
    }
}
