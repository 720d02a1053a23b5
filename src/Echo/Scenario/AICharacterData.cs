/*
 * Holds the serializable data of an AI character in a scenario: an identifier and its content.
 */
using System;
using Echo.AI;

namespace Echo.Scenario
{
    /// <summary>
    /// An AI character placed in a scenario.
    /// </summary>
    [Serializable]
    public class AICharacterData
    {
        public string characterIdentifier;
        /// <summary>
        /// This starts as an empty object, so the content is set even before anything is filled in.
        /// </summary>
        public AICharacterContent characterContent = new();
    }

    [Serializable]
    public class AICharacterContent
    {
        public string name;
        public AICharacterType type;
        public AICharacterPreset preset;
        /// <summary>
        /// Starts as Default unless it is set otherwise.
        /// </summary>
        public AICharacterPersonality personality = AICharacterPersonality.Default;
        public string backstory;
        public InteractableKnowledgeType knowledgeType;
        public string voiceIdentifier;
        public string language;
    }
}
