namespace Echo.AI
{
    /// <summary>
    /// The board a chat synchronizer posts the messages it receives to.
    /// </summary>
    public interface IChatMessageBoard
    {
        void PostMessage(ChatUser from, ChatUser to, string message, bool synchronize = true);
        void LoadMessage(ChatUser ai, ChatUser player = null, bool synchronize = true);
        void CancelMessageLoad(ChatUser ai, bool synchronize = true);
    }
}
