namespace Echo.Scenario
{
    /// <summary>
    /// How a parameter's value is entered: typed, or chosen from a list.
    /// </summary>
    public enum ParameterInputFieldType
    {
        MANUAL,
        DROPDOWN,
    }
}
