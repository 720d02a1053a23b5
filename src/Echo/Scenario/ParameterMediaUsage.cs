namespace Echo.Scenario
{
    /// <summary>
    /// The kind of uploaded file a parameter's value names.
    /// </summary>
    public enum ParameterMediaUsage
    {
        NONE,
        IMAGE,
        VIDEO,
    }
}
