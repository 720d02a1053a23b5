using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// What other systems may do with the desktop player: change its controls, menu action and
    /// options for a while and reset them, place it, and turn its collision off and on.
    /// </summary>
    public interface IDesktopPlayerController : IPlayerController
    {
        IPlayerProxy Proxy { get; }
        DesktopPlayerControls Controls { get; }
        void OverrideDesktopControls(DesktopPlayerControls controls);
        void ResetDesktopControls();
        void SetPositionAndRotation(Vector3 position, Quaternion rotation);
        void ResetFromScenarioReload();
        void EnableCollision(bool value);
        void OverrideMenuAction(InputAction action);
        void OverrideInputControlOptions(PlayerInputControlOptions options);
        void ResetMenuAction();
        void ResetInputControlOptions();
        void ResetPlayerPosition();
        void LockCursor();
    }
}
