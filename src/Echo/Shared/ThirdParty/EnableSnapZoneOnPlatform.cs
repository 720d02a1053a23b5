/*
 * Enables or disables a VRIF snap zone once a scenario has loaded, depending on the app type
 * reported by the platform data provider. Awake subscribes to SharedCallbacks.ScenarioLoaded and,
 * when no zone is assigned, takes the SnapZone on the same object. OnScenarioLoaded picks the
 * result, and SetupSnapZone applies it. The zone is always switched on and given its starting item
 * first, then switched off again when the platform does not match.
 */
using BNG;
using UnityEngine;

namespace Echo.Shared.ThirdParty
{
    /// <summary>
    /// Enables or disables a snap zone based on the current platform. This has been specifically built for VR on BNG's SnapZone class.
    /// </summary>
    public class EnableSnapZoneOnPlatform : MonoBehaviour
    {
        /// <summary>
        /// App type for which the zone stays enabled; DEV_ENVIRONMENT enables the zone whatever
        /// this is set to.
        /// </summary>
        [Header("Settings")]
        [SerializeField]
        private EchoAppType _platform;

        [SerializeField, Tooltip("The snap zone to enable/disable. If not set, the current game object's will be used."), Space]
        private SnapZone _snapZone;
        
        [SerializeField]
        private Optional<Grabbable> _startingItem;

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the handler still runs while the
            // component itself is disabled.
            SharedCallbacks.ScenarioLoaded += OnScenarioLoaded;

            if (_snapZone == null)
            {
                _snapZone = GetComponent<SnapZone>();
            }
        }

        private void OnDestroy()
        {
            SharedCallbacks.ScenarioLoaded -= OnScenarioLoaded;
        }

        private void OnScenarioLoaded(IPlatformDataProvider platformDataProvider)
        {
            var appType = platformDataProvider.GetAppType();
            // UNKNOWN leaves the snap zone exactly as it was, with no starting item grabbed.
            if (appType == EchoAppType.UNKNOWN)
            {
                if (!Application.isEditor)
                {
                    Debug.LogWarning("Platform data provider returned UNKNOWN app type.");
                }

                return;
            }

            var eval = false;
            if (appType == EchoAppType.DEV_ENVIRONMENT)
            {
                eval = true;
            }
            else
            {
                eval = appType == _platform;
            }

            SetupSnapZone(eval);

        }

        private void SetupSnapZone(bool enabledValue)
        {
            // Every outcome passes through here, so a non-matching platform snaps the starting
            // item and then releases it in DisableSnapZone.
            _snapZone.enabled = true;
            
            if (_startingItem.HasValue)
            {
                _snapZone.GrabGrabbable(_startingItem.Value);
            }

            if (!enabledValue)
            {
                DisableSnapZone();
            }
        }

        private void DisableSnapZone()
        {
            if (_startingItem.HasValue)
            {
                // ReleaseAll only runs when a starting item is configured.
                _snapZone.ReleaseAll();
            }

            _snapZone.enabled = false;
        }
    }
}
