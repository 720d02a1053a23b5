namespace Echo
{
    /// <summary>
    /// How the Explore app is played: on a desktop screen or in a VR headset.
    /// </summary>
    public enum ExploreMode
    {
        DESKTOP,
        VR,
    }
}
