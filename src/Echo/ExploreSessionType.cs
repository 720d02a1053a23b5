namespace Echo
{
    /// <summary>
    /// Whether the player plays alone or in a team session a guide leads.
    /// </summary>
    public enum ExploreSessionType
    {
        NONE,
        INDIVIDUAL,
        TEAM,
    }
}
