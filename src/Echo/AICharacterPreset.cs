namespace Echo
{
    /// <summary>
    /// A ready-made AI character; CUSTOM is one the user describes. The order is the preset
    /// dropdown's.
    /// </summary>
    public enum AICharacterPreset
    {
        CUSTOM,
        INSTRUCTOR,
    }
}
