namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// The course of an interaction made with a held item.
    /// </summary>
    public enum XRInteractionState
    {
        NotStarted,
        Started,
        Performed,
        Ended,
    }
}
