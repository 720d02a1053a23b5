using System;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// A parameter an interactable exposes to scenarios.
    /// </summary>
    [Serializable]
    public class ParameterData
    {
        public string title;
        /// <summary>
        /// The parameter's settings for the editor: "type", "configurable", "enumvalues",
        /// "wildcards", "keyvaluepairs", "mediausage".
        /// </summary>
        public JObject fields = new();
    }
}
