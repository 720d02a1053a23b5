using System;
using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Reports the colliders that enter and leave this object's trigger.
    /// </summary>
    public class CollisionStateProvider : MonoBehaviour
    {
        public event Action<Collider> ColliderEntered;
        public event Action<Collider> ColliderExited;

        private void OnTriggerEnter(Collider other)
        {
            ColliderEntered?.Invoke(other);
        }

        private void OnTriggerExit(Collider other)
        {
            ColliderExited?.Invoke(other);
        }
    }
}
