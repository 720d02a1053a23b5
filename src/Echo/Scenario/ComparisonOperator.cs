namespace Echo.Scenario
{
    /// <summary>
    /// How a condition compares a parameter's value to its own.
    /// </summary>
    public enum ComparisonOperator
    {
        EQUAL,
        NOT_EQUAL,
        GREATER_THAN,
        LESS_THAN,
    }
}
