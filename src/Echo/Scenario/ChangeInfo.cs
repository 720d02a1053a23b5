using System;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// A parameter's new value with what set it, the player whose change it is and the scenario
    /// instance it belongs to.
    /// </summary>
    [Serializable]
    public class ChangeInfo : ParameterInfo
    {
        public ChangeType changeType;
        public int ownerActorNumber = -1;
        public int scenarioInstanceIndex;

        public static ChangeInfo FromJToken(JToken json)
        {
            return json.ToObject<ChangeInfo>();
        }
    }
}
