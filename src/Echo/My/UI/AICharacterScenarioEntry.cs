using Echo.Scenario;
using UnityEngine;

namespace Echo.My.UI
{
    /// <summary>
    /// A dashboard row's data: the scenario with its environment's name and thumbnail, its AI
    /// character's icon and when it was last changed (local time).
    /// </summary>
    public class AICharacterScenarioEntry
    {
        public ScenarioData data;
        public string modelName;
        public Texture2D thumbnail;
        public Sprite avatarIcon;
        public string date;
    }
}
