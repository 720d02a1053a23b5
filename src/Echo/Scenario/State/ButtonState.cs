namespace Echo.Scenario.State
{
    /// <summary>
    /// What a button input reports: a press, the button held down, and its release.
    /// </summary>
    public enum ButtonState
    {
        Released,
        Pressed,
        Held,
    }
}
