namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Where an input came from.
    /// </summary>
    public enum ParameterInputSource
    {
        PHYSICAL,
    }
}
