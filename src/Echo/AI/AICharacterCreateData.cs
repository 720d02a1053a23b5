using System;

namespace Echo.AI
{
    /// <summary>
    /// What the scenario editor needs to place an AI character.
    /// </summary>
    [Serializable]
    public struct AICharacterCreateData
    {
        public string characterIdentifier;
        public AICharacterType characterType;
        public int groupId;

        /// <summary>
        /// The character types the editor's library offers.
        /// </summary>
        public static readonly AICharacterType[] enabledCharacterTypes = (AICharacterType[])Enum.GetValues(typeof(AICharacterType));

        /// <summary>
        /// The identifier of the library's entry for a character type, the same on every call.
        /// </summary>
        public static string GetDefaultIdentifier(AICharacterType characterType)
        {
            return "default_" + characterType;
        }
    }
}
