namespace Echo.Scenario
{
    /// <summary>
    /// How a condition is linked to the conditions before it.
    /// </summary>
    public enum ConditionalOperator
    {
        AND,
        OR,
    }
}
