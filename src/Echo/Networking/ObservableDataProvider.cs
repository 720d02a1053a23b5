using ExitGames.Client.Photon;
using UnityEngine;

namespace Echo.Networking
{
    /// <summary>
    /// Gives the values of a player's avatar that the other clients should see, by name.
    /// </summary>
    public abstract class ObservableDataProvider : MonoBehaviour
    {
        /// <returns>Null or empty when there is nothing to share.</returns>
        public abstract Hashtable GetObservableData();
    }
}
