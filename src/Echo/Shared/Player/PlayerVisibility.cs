namespace Echo.Shared.Player
{
    /// <summary>
    /// How a player's avatar is shown. RENDERED is the default value, which objects keep until told
    /// otherwise.
    /// </summary>
    public enum PlayerVisibility
    {
        RENDERED,
        TRANSPARENT,
        NONE,
    }
}
