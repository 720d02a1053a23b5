namespace Echo
{
    /// <summary>
    /// The application a build is: each has its own set of shared systems.
    /// </summary>
    public enum EchoAppType
    {
        UNKNOWN,
        DEV_ENVIRONMENT,
        EXPLORE,
        GUIDE,
        CREATE,
        MY_ECHO,
    }
}
