namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Where a handle, such as a lever, stands.
    /// </summary>
    public enum HandleState
    {
        AtMin,
        InBetween,
        AtMax,
    }
}
