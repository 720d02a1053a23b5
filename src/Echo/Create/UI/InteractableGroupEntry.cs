using Echo.Scenario;

namespace Echo.Create.UI
{
    /// <summary>
    /// A folder row of the library: a loaded interactable group, or one of the built-in groups.
    /// </summary>
    public class InteractableGroupEntry
    {
        public string name;
        public bool isFolder;
        public InteractableGroup data;
    }
}
