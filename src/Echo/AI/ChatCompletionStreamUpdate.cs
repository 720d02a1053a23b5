namespace Echo.AI
{
    /// <summary>
    /// What a streamed chat completion reports: text so far, or the whole reply.
    /// </summary>
    public enum ChatCompletionStreamUpdate
    {
        NONE,
        TEXT,
        COMPLETED,
    }
}
