namespace Echo
{
    /// <summary>
    /// Where the Explore app is in its flow. The order matters: code compares states by it.
    /// </summary>
    public enum ExploreState
    {
        NONE,
        INITIALIZING,
        LOADED_LOBBY,
        JOINED_ROOM,
        LOADING_SCENARIO,
        LOADED_SCENARIO,
        FINISHED_LOADING_SCENARIO,
        PLAYING_SCENARIO,
        STOPPED_SCENARIO,
        UNLOADING_SCENARIO,
        ZETHER,
    }
}
