using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// The ring shown around an input while it is selected, and its interaction ring while it is used.
    /// </summary>
    public class InteractableRingDisplay : MonoBehaviour
    {
        [SerializeField] private GameObject _selectionRing;
        [SerializeField] private GameObject _interactionRing;

        public void Select(bool value)
        {
            _selectionRing.SetActive(value);
        }

        public void Interact(bool value)
        {
            _interactionRing.SetActive(value);
        }
    }
}
