namespace Echo.AI
{
    /// <summary>
    /// Which service speaks the replies of a conversation processor.
    /// </summary>
    public enum ConversationProcessorType
    {
        OPEN_AI,
        ELEVEN_LABS,
    }
}
