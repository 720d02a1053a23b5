using System;

namespace Echo.Scenario
{
    /// <summary>
    /// An AI character placed in a scenario.
    /// </summary>
    [Serializable]
    public class AICharacterData
    {
        public string characterIdentifier;
        public AICharacterContent characterContent = new();
    }

    [Serializable]
    public class AICharacterContent
    {
        public string name;
    }
}
