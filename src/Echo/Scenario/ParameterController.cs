namespace Echo.Scenario
{
    /// <summary>
    /// The app whose scenario controls an interactable's parameters.
    /// </summary>
    public enum ParameterController
    {
        GUIDE,
        EXPLORE,
    }
}
