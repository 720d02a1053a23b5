using Echo.Shared;

namespace Echo.Scenario
{
    /// <summary>
    /// What the scenario being played offers the objects in it: its interactables, and the app that
    /// plays it.
    /// </summary>
    public interface IScenarioDataProvider : IPlatformDataProvider
    {
        InteractableInstance[] GetInteractables();
    }
}
