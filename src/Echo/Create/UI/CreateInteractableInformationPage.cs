namespace Echo.Create.UI
{
    /// <summary>
    /// The side panel page about a selected node of an interactable.
    /// </summary>
    public class CreateInteractableInformationPage : CreateInformationPage
    {
    }
}
