namespace Echo
{
    /// <summary>
    /// The menu manager of the Explore app.
    /// </summary>
    public class ExploreMenuManager : MenuManagerBase
    {
    }
}
