namespace Echo.AI
{
    /// <summary>
    /// How the player asked: typed text or speech.
    /// </summary>
    public enum ConversationType
    {
        TEXT,
        SPEECH,
    }
}
