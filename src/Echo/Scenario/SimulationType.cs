namespace Echo.Scenario
{
    /// <summary>
    /// Who evaluated the scenario's relations: the scenario (on the guide) or a participant,
    /// simulating the relations of its user's changes.
    /// </summary>
    public enum SimulationType
    {
        SCENARIO_SIMULATED,
        USER_SIMULATED,
    }
}
