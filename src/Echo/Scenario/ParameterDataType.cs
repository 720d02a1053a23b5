namespace Echo.Scenario
{
    /// <summary>
    /// The kind of value a parameter holds.
    /// </summary>
    public enum ParameterDataType
    {
        FLOAT,
        INT,
        BOOLEAN,
        STRING,
    }
}
