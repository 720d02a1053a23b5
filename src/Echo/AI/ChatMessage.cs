using System;

namespace Echo.AI
{
    /// <summary>
    /// A line of a conversation and who said it.
    /// </summary>
    [Serializable]
    public class ChatMessage
    {
        public ChatUser user;
        public string text;
    }
}
