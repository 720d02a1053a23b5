using UnityEngine;

namespace Echo.Scenario.Extension
{
    /// <summary>
    /// A part of the scene that is kept in step across clients, known on every client by the same
    /// identifier.
    /// </summary>
    public abstract class SynchronizationProvider : MonoBehaviour
    {
        [SerializeField] private string _identifier;

        public string Identifier => _identifier;

        /// <summary>
        /// The network extension this provider belongs to; null when it belongs to none.
        /// </summary>
        public NetworkExtension Extension => GetComponentInParent<NetworkExtension>();
    }
}
