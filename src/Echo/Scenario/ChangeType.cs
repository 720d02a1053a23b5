namespace Echo.Scenario
{
    /// <summary>
    /// What set a parameter's value: a user, a participant's own simulation of the user's
    /// relations, the scenario's initialization, the scenario itself or a relation's action.
    /// </summary>
    public enum ChangeType
    {
        USER_VALUE,
        USER_SIMULATED_VALUE,
        SCENARIO_INITIALIZED_DEFAULT_VALUE,
        SCENARIO_VALUE,
        SCENARIO_ACTION,
    }
}
