namespace Echo.My.UI
{
    /// <summary>
    /// Whether the scenario wizard makes a new scenario or changes an existing one.
    /// </summary>
    public enum ScenarioWizardMode
    {
        CREATE,
        EDIT,
    }
}
