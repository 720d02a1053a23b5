using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// One condition of a relation: a parameter of an interactable compared to a value.
    /// </summary>
    [Serializable]
    public struct ConditionContent
    {
        public string interactableIdentifier;
        public string parameterTitle;
        [JsonConverter(typeof(StringEnumConverter))]
        public ComparisonOperator comparison;
        public string value;

        public static ConditionContent FromJToken(JToken token)
        {
            return token.ToObject<ConditionContent>();
        }

        public JObject ToJObject()
        {
            return JObject.FromObject(this);
        }
    }
}
