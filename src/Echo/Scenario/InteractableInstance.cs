using Echo.AI;

namespace Echo.Scenario
{
    /// <summary>
    /// An interactable of the scenario being played: its data and the component in the scene.
    /// </summary>
    public class InteractableInstance
    {
        private readonly InteractableData _data;

        public InteractableInstance(InteractableData data, InteractableComponent component)
        {
            _data = data;
            Component = component;
        }

        public InteractableComponent Component { get; }

        public string Title => _data.interactableContent.title;

        public string Description => _data.interactableContent.meta.description;

        /// <summary>
        /// The actions AI characters may take on it.
        /// </summary>
        public AICharacterActionType AIInteraction => _data.interactableContent.meta.aiInteraction;
    }
}
