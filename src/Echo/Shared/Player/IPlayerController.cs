using UnityEngine;

namespace Echo.Shared.Player
{
    /// <summary>
    /// The local player's controller, on desktop or in VR, as found on the object tagged Player.
    /// </summary>
    public interface IPlayerController
    {
        Camera PlayerCamera { get; }
    }
}
