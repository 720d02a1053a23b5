using System;
using System.Collections.Generic;

namespace Echo.Scenario
{
    [Serializable]
    public class InteractableContent
    {
        public string title;
        public string imageFileName;
        public List<ParameterData> parameters;
    }
}
