using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// A rule of a scenario: when its conditions hold, its actions run. The conditions are a flat
    /// array, or an object { "conditional": "AND" or "OR", "conditions": [...] } whose elements
    /// are conditions or such objects themselves.
    /// </summary>
    [Serializable]
    public class RelationData
    {
        public string relationIdentifier;
        public JToken conditions = new JArray();
        public List<ConditionActionData> actions = new();
    }
}
