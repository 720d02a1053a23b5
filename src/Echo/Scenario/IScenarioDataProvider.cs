namespace Echo.Scenario
{
    /// <summary>
    /// What the scenario being played offers the characters in it: its interactables.
    /// </summary>
    public interface IScenarioDataProvider
    {
        InteractableInstance[] GetInteractables();
    }
}
