namespace Echo.Scenario
{
    /// <summary>
    /// Whether every participant plays the scenario on their own or all play it together.
    /// </summary>
    public enum ScenarioPlayMode
    {
        INDIVIDUAL,
        TEAM,
    }
}
