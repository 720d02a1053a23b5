namespace Echo.Shared
{
    /// <summary>
    /// Tells the scenario's objects which app plays the scenario.
    /// </summary>
    public interface IPlatformDataProvider
    {
        EchoAppType GetAppType() => EchoApp.GetAppType();
    }
}
