/*
 * Reports a VRIF SnapZone's snap and detach events through SnapZoneSynchronizationProvider. On
 * snap it passes the identifier of the item's TransformSynchronizationProvider; detach passes no
 * identifier. Awake must resolve the zone before OnEnable adds listeners.
 */
using BNG;
using Echo.Scenario.Extension;
using UnityEngine;

namespace Echo.Shared.ThirdParty
{
    public class VRIFSnapZoneSynchronizationProvider : SnapZoneSynchronizationProvider
    {
        [SerializeField, Tooltip("The snap zone to synchronize. If not set, the current game object's will be used.")] 
        private SnapZone _snapZone;
        
        private void Awake()
        {
            if (_snapZone == null)
            {
                _snapZone = GetComponent<SnapZone>();
            }
        }

        private void OnEnable()
        {
            _snapZone.OnSnapEvent.AddListener(OnSnapEvent);
            _snapZone.OnDetachEvent.AddListener(OnDetachEvent);
        }

        private void OnDisable()
        {
            _snapZone.OnSnapEvent.RemoveListener(OnSnapEvent);
            _snapZone.OnDetachEvent.RemoveListener(OnDetachEvent);
        }

        private void OnSnapEvent(Grabbable grabbable)
        {
            // The snapped grabbable needs a TransformSynchronizationProvider on the same object;
            // its Identifier names the item that was snapped.
            var syncProvider = grabbable.GetComponent<TransformSynchronizationProvider>();
            InvokeOnSnapEvent(syncProvider.Identifier);
        }

        private void OnDetachEvent(Grabbable grabbable)
        {
            // Detach carries no identifier, so which item left is not reported.
            InvokeOnDetachEvent();
        }
    }
}
