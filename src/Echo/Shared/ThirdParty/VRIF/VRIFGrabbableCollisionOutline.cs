using UnityEngine;

namespace Echo.Shared.ThirdParty.VRIF
{
    /// <summary>
    /// The outline that shows a held item can be used with the input it is in.
    /// </summary>
    public class VRIFGrabbableCollisionOutline : MonoBehaviour
    {
        [SerializeField] private Outline _outline;

        public void Enable(bool value)
        {
            _outline.enabled = value;
        }
    }
}
