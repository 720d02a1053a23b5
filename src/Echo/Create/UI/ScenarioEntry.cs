using Echo.Scenario;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// A scenario as the scenario browser lists it: its data, model and local update time.
    /// </summary>
    public class ScenarioEntry
    {
        public ScenarioData data;
        public string modelName;
        public Texture2D thumbnail;
        public string date;
    }
}
