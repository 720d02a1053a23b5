namespace Echo.AI
{
    /// <summary>
    /// The stock lines a character speaks without asking the assistant.
    /// </summary>
    public enum GenericAIResponseType
    {
        LATE_REACTION,
        TIMEOUT,
        INTERACTION_LIMIT_REACHED,
    }
}
