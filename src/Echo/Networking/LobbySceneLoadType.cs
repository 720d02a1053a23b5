namespace Echo.Networking
{
    /// <summary>
    /// How the lobby scene came to load: the first time, or again (back from a scenario).
    /// </summary>
    public enum LobbySceneLoadType
    {
        LOADED,
        RELOADED,
    }
}
