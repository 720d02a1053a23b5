using Echo.Shared.UI;
using UnityEngine;

namespace Echo.Shared.VR
{
    /// <summary>
    /// A world-space canvas of the interface; items dragged on it move on its plane.
    /// </summary>
    public class VRUICanvas : MonoBehaviour
    {
        public DraggableSnapZone[] GetSnapZones()
        {
            return GetComponentsInChildren<DraggableSnapZone>();
        }
    }
}
