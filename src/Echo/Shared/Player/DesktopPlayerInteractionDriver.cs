using System;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Selects the interactable under the crosshair, and uses it while the left mouse button is held
    /// down on it. The crosshair is at the free cursor, or in the centre of the screen while the
    /// cursor is locked.
    /// </summary>
    public class DesktopPlayerInteractionDriver : MonoBehaviour
    {
        [SerializeField] private Camera _camera;

        public event Action StartedSelecting;
        public event Action StoppedSelecting;
        public event Action StoppedInteracting;

        /// <summary>
        /// The interactable under the crosshair; null when there is none.
        /// </summary>
        public InteractableComponent Selected { get; private set; }

        public bool Interacting { get; private set; }

        public void Enable(bool enabled)
        {
            this.enabled = enabled;
        }

        /// <summary>
        /// While interacting the selection stays on the interactable in use. Without a mouse nothing
        /// is selected.
        /// </summary>
        private void Update()
        {
            Mouse mouse = Mouse.current;
            if (mouse == null)
            {
                return;
            }
            if (Interacting)
            {
                if (!mouse.leftButton.isPressed)
                {
                    Interacting = false;
                    StoppedInteracting?.Invoke();
                }
                return;
            }

            Vector2 crosshair = Cursor.visible ? mouse.position.ReadValue() : new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            InteractableComponent target = Physics.Raycast(_camera.ScreenPointToRay(crosshair), out RaycastHit hit)
                ? hit.collider.GetComponentInParent<InteractableComponent>()
                : null;
            if (target != Selected)
            {
                bool wasSelecting = Selected != null;
                Selected = target;
                if (wasSelecting)
                {
                    StoppedSelecting?.Invoke();
                }
                if (target != null)
                {
                    StartedSelecting?.Invoke();
                }
            }
            Interacting = Selected != null && mouse.leftButton.wasPressedThisFrame;
        }
    }
}
