using BNG;
using Echo.Shared.Player;
using UnityEngine;

namespace Echo.Shared.VR
{
    /// <summary>
    /// The player's controller in VR, whose hands point at the interface with a UI pointer.
    /// </summary>
    public interface IVRPlayerController : IPlayerController
    {
        /// <summary>
        /// The camera the UI pointer's events are raised for.
        /// </summary>
        Camera InteractionCamera { get; }

        UIPointer GetUIPointer();
    }
}
