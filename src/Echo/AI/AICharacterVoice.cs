/*
 * Describes a character voice by display name, voice identifier and language code, with an English
 * default.
 */
using System;

namespace Echo.AI
{
    public struct AICharacterVoice
    {
        public string name;
        public string voiceIdentifier;
        public string language;

        /// <summary>
        /// ConversationUtility maps this identifier to Voice.Echo.
        /// </summary>
        public static AICharacterVoice Default => new AICharacterVoice
        {
            name = String.Empty,
            voiceIdentifier = "gUABw7pXQjhjt0kNFBTF",
            language = "en"
        };
    }
}
