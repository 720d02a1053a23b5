using System;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// A parameter of an interactable with a value, as a change's JSON carries them.
    /// </summary>
    [Serializable]
    public class ParameterInfo
    {
        public string interactableIdentifier;
        public string parameterTitle;
        public JToken value;

        public static ParameterInfo FromJObject(JObject json)
        {
            return json.ToObject<ParameterInfo>();
        }
    }
}
