using UnityEngine;

namespace Echo.Shared.UI
{
    /// <summary>
    /// A place on a world-space canvas that holds one dropped <see cref="WorldSpaceDraggable"/>.
    /// </summary>
    public class DraggableSnapZone : MonoBehaviour
    {
        [SerializeField, Tooltip("How near, in screen pixels, the pointer must come to the zone's centre.")]
        private float _range = 50f;
        [SerializeField, Tooltip("Shown while a dragged item is in range.")]
        private GameObject _highlight;

        private RectTransform _item;

        public bool IsOccupied => _item != null;

        public bool CheckRange(Camera eventCamera, Vector2 screenPoint)
        {
            return Vector2.Distance(eventCamera.WorldToScreenPoint(transform.position), screenPoint) <= _range;
        }

        public void OnSnapZoneEnter()
        {
            _highlight.SetActive(true);
        }

        public void OnSnapZoneExit()
        {
            _highlight.SetActive(false);
        }

        /// <summary>
        /// Takes the item into the zone's centre; refused while another item is in it.
        /// </summary>
        public bool Occupy(RectTransform item)
        {
            _highlight.SetActive(false);
            if (IsOccupied)
            {
                return false;
            }
            _item = item;
            item.SetParent(transform, false);
            item.localPosition = Vector3.zero;
            return true;
        }

        public void Release()
        {
            _item = null;
        }
    }
}
