namespace Echo
{
    /// <summary>
    /// The Create app's menu; its popup is the one the editor's screens use.
    /// </summary>
    public class CreateMenuManager : MenuManagerBase
    {
    }
}
