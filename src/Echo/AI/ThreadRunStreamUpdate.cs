namespace Echo.AI
{
    /// <summary>
    /// What a streamed assistant run reports: text so far, an action, or the whole reply.
    /// </summary>
    public enum ThreadRunStreamUpdate
    {
        NONE,
        TEXT,
        ACTION,
        COMPLETED,
    }
}
