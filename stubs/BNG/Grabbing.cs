// Stand-in for the VR Interaction Framework's grabbing (namespace BNG): who holds a Grabbable (a hand Grabber or a SnapZone), grab points and hand poses.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BNG
{
    public enum ControllerHand { None, Left, Right }

    public class HandPose : ScriptableObject { }

    public class GrabPoint : MonoBehaviour
    {
        public HandPose SelectedHandPose;
    }

    public class Grabbable : MonoBehaviour
    {
        public List<Transform> GrabPoints = new List<Transform>();

        internal Grabber m_Grabber;
        internal SnapZone m_SnapZone;

        /// <summary>The hand holding it; null when free or held by a snap zone.</summary>
        public Grabber GetPrimaryGrabber() => m_Grabber;

        /// <summary>The active grab point nearest the grabber; null if it has none.</summary>
        public Transform GetClosestGrabPoint(Grabber grabber)
        {
            Transform closest = null;
            foreach (Transform point in GrabPoints)
            {
                if (point == null || !point.gameObject.activeInHierarchy) continue;
                if (closest == null || Vector3.Distance(point.position, grabber.transform.position) < Vector3.Distance(closest.position, grabber.transform.position)) closest = point;
            }

            return closest;
        }
    }

    public class Grabber : MonoBehaviour
    {
        public ControllerHand HandSide;
        public Transform HandsGraphics;

        public Grabbable HeldGrabbable { get; private set; }

        /// <summary>Takes the nearest Grabbable no other hand holds whose colliders touch this grabber's colliders (out of a snap zone if it sits in one).</summary>
        public void TryGrab()
        {
            if (HeldGrabbable != null) return;
            Collider[] reach = GetComponentsInChildren<Collider>();
            Grabbable nearest = null;
            foreach (Grabbable grabbable in FindObjectsByType<Grabbable>(FindObjectsSortMode.None))
            {
                if (!grabbable.enabled || grabbable.m_Grabber != null || !Touches(reach, grabbable.GetComponentsInChildren<Collider>())) continue;
                if (nearest == null || Vector3.Distance(grabbable.transform.position, transform.position) < Vector3.Distance(nearest.transform.position, transform.position)) nearest = grabbable;
            }

            if (nearest == null) return;
            if (nearest.m_SnapZone != null) nearest.m_SnapZone.ReleaseAll();
            nearest.m_Grabber = this;
            HeldGrabbable = nearest;
        }

        private static bool Touches(Collider[] a, Collider[] b)
        {
            foreach (Collider x in a)
            {
                foreach (Collider y in b)
                {
                    if (x.enabled && y.enabled && Physics.Overlap(x, y)) return true;
                }
            }

            return false;
        }

        /// <summary>Lets go of the held Grabbable, which stays where it is.</summary>
        public void TryRelease()
        {
            if (HeldGrabbable == null) return;
            HeldGrabbable.m_Grabber = null;
            HeldGrabbable = null;
        }
    }

    public class SnapZone : MonoBehaviour
    {
        public UnityEvent<Grabbable> OnSnapEvent = new UnityEvent<Grabbable>();
        public UnityEvent<Grabbable> OnDetachEvent = new UnityEvent<Grabbable>();

        public Grabbable HeldItem { get; private set; }

        /// <summary>An enabled zone takes the item (from a hand or another zone, letting go of its own item first), snaps it to its pose and raises OnSnapEvent.</summary>
        public void GrabGrabbable(Grabbable grab)
        {
            if (!enabled || grab == null || HeldItem == grab) return;
            ReleaseAll();
            if (grab.m_SnapZone != null) grab.m_SnapZone.ReleaseAll();
            if (grab.m_Grabber != null) grab.m_Grabber.TryRelease();
            HeldItem = grab;
            grab.m_SnapZone = this;
            grab.transform.SetPositionAndRotation(transform.position, transform.rotation);
            OnSnapEvent.Invoke(grab);
        }

        /// <summary>Lets go of the held item and raises OnDetachEvent.</summary>
        public void ReleaseAll()
        {
            if (HeldItem == null) return;
            Grabbable item = HeldItem;
            HeldItem = null;
            item.m_SnapZone = null;
            OnDetachEvent.Invoke(item);
        }
    }

    public class HandController : MonoBehaviour
    {
        public HandPose HandPoseOverride;

        /// <summary>The pose the hand shows (null: its default pose).</summary>
        public HandPose CurrentHandPose { get; private set; }

        public void UpdateCurrentHandPose() => CurrentHandPose = HandPoseOverride;
    }
}
