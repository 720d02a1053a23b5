namespace Echo.Scenario
{
    /// <summary>
    /// DEFAULT resets the values to their defaults; RESTART also runs the relations on them again.
    /// </summary>
    public enum ScenarioReloadType
    {
        DEFAULT,
        RESTART,
    }
}
