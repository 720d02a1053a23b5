namespace Echo.AI
{
    /// <summary>
    /// What the chat input's placeholder tells the player.
    /// </summary>
    public enum AIChatInputHint
    {
        EMPTY,
        USAGE,
        TYPING,
        RECORDING,
        BUSY_CHARACTER,
    }
}
