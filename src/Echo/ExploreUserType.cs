namespace Echo
{
    /// <summary>
    /// Who uses the Explore app: nobody yet, a guest in a hosted session, or a signed-in user.
    /// </summary>
    public enum ExploreUserType
    {
        NONE,
        GUEST,
        REGISTERED,
    }
}
