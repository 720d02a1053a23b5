namespace Echo.Create.UI
{
    /// <summary>
    /// The tools of the library's Scenario Tools group.
    /// </summary>
    public enum ScenarioTool
    {
        ADD_RELATION_LINK,
    }
}
