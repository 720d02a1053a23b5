using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// An interactable placed in a scenario's scene; its instance holds what the scenario knows of it.
    /// </summary>
    public class InteractableComponent : MonoBehaviour
    {
        [SerializeField] private string _interactableIdentifier;

        public string Identifier => _interactableIdentifier;

        public InteractableInstance Instance { get; set; }
    }
}
