namespace Echo.Create.UI
{
    /// <summary>
    /// The side panel page about a selected node of an AI character.
    /// </summary>
    public class CreateCharacterInformationPage : CreateInformationPage
    {
    }
}
