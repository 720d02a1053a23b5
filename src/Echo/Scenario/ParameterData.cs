using System;

namespace Echo.Scenario
{
    /// <summary>
    /// A parameter an interactable exposes to scenarios.
    /// </summary>
    [Serializable]
    public class ParameterData
    {
        public string title;
    }
}
