using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace Echo.Shared.Player
{
    /// <summary>
    /// W, A, S and D walk the player the way it faces; the mouse looks around.
    /// </summary>
    public class KeyboardAndMouseInputDriver : PlayerInputDriver
    {
        public override void OnUpdate(Transform player)
        {
            Keyboard keyboard = Keyboard.current;
            var direction = new Vector3(Axis(keyboard.dKey, keyboard.aKey), 0f, Axis(keyboard.wKey, keyboard.sKey));
            if (direction == Vector3.zero)
            {
                return;
            }
            player.position += player.rotation * direction.normalized * (Options.movementSpeed * Time.deltaTime);
        }

        /// <summary>
        /// The view turns after the walk, so the camera ends the frame where the player stands.
        /// </summary>
        public override void OnLateUpdate(Transform player)
        {
            Look(player, Mouse.current.delta.ReadValue());
        }

        private static float Axis(ButtonControl positive, ButtonControl negative)
        {
            return (positive.isPressed ? 1f : 0f) - (negative.isPressed ? 1f : 0f);
        }
    }
}
