using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Walks to a click like the mouse scheme; dragging with the right button held turns the view.
    /// </summary>
    public class MouseCameraDragInputDriver : MouseInputDriver
    {
        public override void OnLateUpdate(Transform player)
        {
            Mouse mouse = Mouse.current;
            if (mouse.rightButton.isPressed)
            {
                Look(player, mouse.delta.ReadValue());
            }
        }
    }
}
