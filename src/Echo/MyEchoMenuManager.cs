namespace Echo
{
    /// <summary>
    /// The menu manager of the My Echo app.
    /// </summary>
    public class MyEchoMenuManager : MenuManagerBase
    {
    }
}
