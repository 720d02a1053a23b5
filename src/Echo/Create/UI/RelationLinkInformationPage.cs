namespace Echo.Create.UI
{
    /// <summary>
    /// The side panel page about a selected node of a relation link.
    /// </summary>
    public class RelationLinkInformationPage : CreateInformationPage
    {
    }
}
