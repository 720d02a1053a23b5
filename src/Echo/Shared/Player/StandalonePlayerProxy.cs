using UnityEngine;

namespace Echo.Shared.Player
{
    /// <summary>
    /// The player's body outside team sessions, where no networked avatar exists.
    /// </summary>
    public class StandalonePlayerProxy : MonoBehaviour, IPlayerProxy
    {
        [SerializeField] private Transform _head;

        public Transform Transform => transform;
        public Transform Head => _head;
    }
}
