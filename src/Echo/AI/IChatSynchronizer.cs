namespace Echo.AI
{
    /// <summary>
    /// Sends what happens on the chat board to the other players of the session.
    /// </summary>
    public interface IChatSynchronizer
    {
        void Initialize(IChatMessageBoard board);
        void DeInitialize();
        void LoadMessage(ChatUser ai, ChatUser player);
        void CancelMessageLoad(ChatUser ai);
        void PostMessage(ChatUser from, ChatUser to, string message);
    }
}
