namespace Echo.Create.UI
{
    /// <summary>
    /// A blank row that pads the library list to its full length.
    /// </summary>
    public class EmptyLibraryListEntry : LibraryListEntry
    {
    }
}
