using System;

namespace Echo.Scenario
{
    /// <summary>
    /// A folder of the interactable library.
    /// </summary>
    [Serializable]
    public struct InteractableGroup
    {
        public int id;
        public InteractableGroupContent groupContent;

        /// <summary>
        /// The built-in folders of the editor's library, before the loaded groups.
        /// </summary>
        public static InteractableGroup ScenarioToolsGroup => new() { id = -2, groupContent = new InteractableGroupContent { name = "Scenario Tools" } };

        public static InteractableGroup AICharactersGroup => new() { id = -3, groupContent = new InteractableGroupContent { name = "AI Characters" } };
    }

    [Serializable]
    public class InteractableGroupContent
    {
        public string name;
        public bool usesGroupImage;
        public string imageFileName;
    }
}
