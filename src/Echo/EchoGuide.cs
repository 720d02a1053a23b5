namespace Echo
{
    /// <summary>
    /// The Guide app's systems and state, for the scripts of that app.
    /// </summary>
    public static class EchoGuide
    {
        public static AuthenticationSystem authentication => EchoApp.GetSharedSystem<AuthenticationSystem>();
        public static ScenarioPlayingSystem scenarioPlaying => EchoApp.GetSharedSystem<ScenarioPlayingSystem>();

        public static bool IsGuideApplication => EchoApp.GetAppType() == EchoAppType.GUIDE;
    }
}
