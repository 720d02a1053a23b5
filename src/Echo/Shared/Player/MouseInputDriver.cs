using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// A click on the scene walks the player to the point clicked, at the player's own height.
    /// </summary>
    public class MouseInputDriver : PlayerInputDriver
    {
        private Vector3? _destination;

        public override void OnUpdate(Transform player)
        {
            Mouse mouse = Mouse.current;
            if (mouse.leftButton.wasReleasedThisFrame &&
                Physics.Raycast(Camera.ScreenPointToRay(mouse.position.ReadValue()), out RaycastHit hit))
            {
                _destination = new Vector3(hit.point.x, player.position.y, hit.point.z);
            }
            if (_destination == null)
            {
                return;
            }

            Vector3 toDestination = _destination.Value - player.position;
            float step = Options.movementSpeed * Time.deltaTime;
            if (toDestination.magnitude <= step)
            {
                player.position = _destination.Value;
                _destination = null;
                return;
            }
            player.position += toDestination.normalized * step;
        }

        /// <summary>
        /// A walk under way stops, so the player does not set off again when enabled.
        /// </summary>
        public override void OnDisable()
        {
            _destination = null;
        }

        public override void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            _destination = null;
            base.SetPositionAndRotation(position, rotation);
        }

        public override void Reset()
        {
            _destination = null;
            base.Reset();
        }
    }
}
