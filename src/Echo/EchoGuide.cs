namespace Echo
{
    /// <summary>
    /// The Guide app's systems and state, for the scripts of that app.
    /// </summary>
    public static class EchoGuide
    {
        public static AuthenticationSystem authentication => EchoApp.GetSharedSystem<AuthenticationSystem>();
        public static ScenarioPlayingSystem scenarioPlaying => EchoApp.GetSharedSystem<ScenarioPlayingSystem>();
        public static GuideSpectatingSystem spectating => EchoApp.GetSharedSystem<GuideSpectatingSystem>();
        public static GuidePlayerSystem players => EchoApp.GetSharedSystem<GuidePlayerSystem>();

        public static bool IsGuideApplication => EchoApp.GetAppType() == EchoAppType.GUIDE;
    }
}
