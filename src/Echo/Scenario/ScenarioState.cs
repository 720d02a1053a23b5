namespace Echo.Scenario
{
    /// <summary>
    /// The state of a scenario being played; NONE before it starts.
    /// </summary>
    public enum ScenarioState
    {
        NONE,
        INITIALIZING_DEFAULT_VALUES,
        STARTED,
        PAUSED,
        STOPPED,
        RELOADED,
    }
}
