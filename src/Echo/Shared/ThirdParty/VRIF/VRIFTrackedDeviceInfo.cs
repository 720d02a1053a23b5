using BNG;
using UnityEngine;

namespace Echo.Shared.ThirdParty.VRIF
{
    /// <summary>
    /// A tracked hand controller: its hand and the interaction it is busy with.
    /// </summary>
    public class VRIFTrackedDeviceInfo : MonoBehaviour
    {
        [SerializeField] private HandController _controller;

        public HandController Controller => _controller;

        public TrackedDeviceInteraction CurrentInteraction { get; private set; }

        public void StartInteraction(TrackedDeviceInteraction interaction)
        {
            CurrentInteraction = interaction;
        }

        public void StopInteraction()
        {
            CurrentInteraction = TrackedDeviceInteraction.NONE;
        }
    }
}
