using System;

namespace Echo.AI
{
    /// <summary>
    /// An AI character's personality as five traits, each from 0 to 10.
    /// </summary>
    [Serializable]
    public struct AICharacterPersonality
    {
        public int openness;
        public int orderliness;
        public int sociability;
        public int kindness;
        public int stability;

        public static AICharacterPersonality Default => new() { openness = 5, orderliness = 5, sociability = 5, kindness = 5, stability = 5 };

        /// <summary>
        /// The fixed traits of a preset; CUSTOM has the default ones.
        /// </summary>
        public static AICharacterPersonality FromPreset(AICharacterPreset preset)
        {
            return preset switch
            {
                AICharacterPreset.INSTRUCTOR => new AICharacterPersonality { openness = 6, orderliness = 9, sociability = 7, kindness = 7, stability = 9 },
                _ => Default,
            };
        }
    }
}
