using BNG;
using UnityEngine;

namespace Echo.Shared.ThirdParty.VRIF
{
    /// <summary>
    /// Put on a grabbable item's collider: a <see cref="VRIFGrabbableCollisionInputProvider"/> the
    /// held item enters can then be used with it.
    /// </summary>
    public class VRIFGrabbableCollisionInputPoint : MonoBehaviour
    {
        [SerializeField] private Grabbable _grabbable;
        [SerializeField] private VRIFGrabbableCollisionOutline _outline;

        public Grabbable Grabbable => _grabbable;
        public VRIFGrabbableCollisionOutline Outline => _outline;

        /// <summary>
        /// The input the item is in; null when none.
        /// </summary>
        public VRIFGrabbableCollisionInputProvider ConnectedInput { get; private set; }

        /// <summary>
        /// The hand holding the item; null when no hand holds it.
        /// </summary>
        public Grabber GetGrabber()
        {
            return _grabbable.GetPrimaryGrabber();
        }

        public void ConnectToInput(VRIFGrabbableCollisionInputProvider input)
        {
            ConnectedInput = input;
        }

        public void DisconnectFromInput(VRIFGrabbableCollisionInputProvider input)
        {
            if (ConnectedInput == input)
            {
                ConnectedInput = null;
            }
        }
    }
}
