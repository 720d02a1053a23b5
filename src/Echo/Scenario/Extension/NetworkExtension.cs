using System.Linq;
using Echo.Networking;
using UnityEngine;

namespace Echo.Scenario.Extension
{
    /// <summary>
    /// The synchronized parts of an interactable, the providers among its children. Its snap zones
    /// are kept in step over the network from the start.
    /// </summary>
    public class NetworkExtension : MonoBehaviour
    {
        public SynchronizationProvider[] SynchronizationProviders { get; private set; }

        /// <returns>The provider of that type and identifier anywhere in the scene; null if none.</returns>
        public static T GetSynchronizationProvider<T>(string identifier) where T : SynchronizationProvider
        {
            return FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault(provider => provider.Identifier == identifier);
        }

        private void Awake()
        {
            SynchronizationProviders = GetComponentsInChildren<SynchronizationProvider>(true);
            foreach (var snapZone in SynchronizationProviders.OfType<SnapZoneSynchronizationProvider>())
            {
                snapZone.gameObject.AddComponent<PhotonSnapZoneView>().Initialize(snapZone);
            }
        }
    }
}
