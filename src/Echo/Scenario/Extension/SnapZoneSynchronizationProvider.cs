using System;
using UnityEngine;

namespace Echo.Scenario.Extension
{
    /// <summary>
    /// A snap zone whose snaps and detaches are shared: Snapped carries the zone's and the snapped
    /// object's identifiers, Detached the zone's.
    /// </summary>
    public abstract class SnapZoneSynchronizationProvider : SynchronizationProvider
    {
        public event Action<string, string> Snapped;
        public event Action<string> Detached;

        [SerializeField, Tooltip("Only objects of this zone's own network extension are snapped into it.")]
        private bool _isOnlyUsedByInteractable;

        private bool _eventsEnabled = true;

        public bool IsOnlyUsedByInteractable => _isOnlyUsedByInteractable;

        /// <summary>
        /// While disabled, snaps and detaches are not raised.
        /// </summary>
        public void EnableEvents(bool value)
        {
            _eventsEnabled = value;
        }

        protected void InvokeOnSnapEvent(string transformSynchronizerIdentifier)
        {
            if (_eventsEnabled)
            {
                Snapped?.Invoke(Identifier, transformSynchronizerIdentifier);
            }
        }

        protected void InvokeOnDetachEvent()
        {
            if (_eventsEnabled)
            {
                Detached?.Invoke(Identifier);
            }
        }
    }
}
