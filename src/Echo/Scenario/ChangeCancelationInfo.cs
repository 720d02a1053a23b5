using System;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// A user's change that was called off: the parameter and the value it went back to.
    /// </summary>
    [Serializable]
    public class ChangeCancelationInfo : ParameterInfo
    {
        public new static ChangeCancelationInfo FromJObject(JObject json)
        {
            return json.ToObject<ChangeCancelationInfo>();
        }
    }
}
