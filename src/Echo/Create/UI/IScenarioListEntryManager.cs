namespace Echo.Create.UI
{
    /// <summary>
    /// What a scenario list row tells when the user picks it.
    /// </summary>
    public interface IScenarioListEntryManager
    {
        void SelectScenario(ScenarioListEntry scenarioEntry);
    }
}
