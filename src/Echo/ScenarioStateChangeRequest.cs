/*
 * Requests to change the scenario's state; only loading start is named.
 */
namespace Echo
{
    public enum ScenarioStateChangeRequest
    {
        SCENARIO_LOAD_STARTED,
    }
}
