/*
 * Mirrors snaps and detaches of one snap zone across the Photon network. Initialize links the view
 * to a SnapZoneSynchronizationProvider and listens to its Snapped and Detached events. Each local
 * event is sent as a network extension update through EchoNetwork. Awake listens to every incoming
 * Photon event and applies those that name this provider's identifier to the provider's SnapZone.
 * Remote changes run with the provider's events switched off, and Initialize must come before any
 * matching event, since every handler reads _provider.
 */
using System.Linq;
using BNG;
using Echo.Scenario.Extension;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Echo.Networking
{
    public class PhotonSnapZoneView : MonoBehaviour
    {
        private SnapZoneSynchronizationProvider _provider;

        private void Awake()
        {
            // The handler is added in Awake and removed in OnDestroy, so a destroyed view stops
            // getting network events.
            PhotonNetwork.NetworkingClient.EventReceived += OnEventReceived;
        }
        
        private void OnDestroy()
        {
            PhotonNetwork.NetworkingClient.EventReceived -= OnEventReceived;
        }

        /// <summary>
        /// Until this runs, _provider is null and the handlers below would fail on a matching
        /// event.
        /// </summary>
        public void Initialize(SnapZoneSynchronizationProvider provider)
        {
            _provider = provider;
            _provider.Snapped += OnSnapEvent;
            _provider.Detached += OnDetachEvent;
        }
        
        private void OnSnapEvent(string snapZoneSynchronizerId, string transformSynchronizerId)
        {
            Debug.Log($"Sending snap event for snap zone {snapZoneSynchronizerId} with grabbable {transformSynchronizerId}");
            EchoNetwork.RaiseParameterNetworkExtensionUpdate(NetworkExtensionUpdate.SNAP_ZONE_SNAP, snapZoneSynchronizerId, transformSynchronizerId);
        }
        
        private void OnDetachEvent(string snapZoneSynchronizerId)
        {
            Debug.Log($"Sending detach event for snap zone {snapZoneSynchronizerId}");
            EchoNetwork.RaiseParameterNetworkExtensionUpdate(NetworkExtensionUpdate.SNAP_ZONE_DETACH, snapZoneSynchronizerId);
        }
        
        private void OnEventReceived(EventData data)
        {
            // Only event code 14 is handled. Its payload is an object array: the update type at
            // index 0, the snap zone identifier at 1 and, for a snap, the transform synchronizer
            // identifier at 2.
            if(data.Code != 14)
                return;
            
            object[] info = (object[]) data.CustomData;
            NetworkExtensionUpdate updateType = (NetworkExtensionUpdate) info[0];
            
            // Update types other than snap and detach are ignored here.
            switch (updateType)
            {
                case NetworkExtensionUpdate.SNAP_ZONE_SNAP:
                    OnRemoteSnapZoneSnap(info);
                    break;
                case NetworkExtensionUpdate.SNAP_ZONE_DETACH:
                    OnRemoteSnapZoneDetach(info);
                    break;
            }
        }

        private void OnRemoteSnapZoneSnap(object[] data)
        {
            // Every view gets every event, so each one filters by its own provider identifier. For
            // example, an event for zone "A" is dropped by the view for zone "B".
            if((string)data[1] != _provider.Identifier)
                return;
            
            string transformSyncId = (string)data[2];
            
            // The grabbable is found by its transform synchronizer identifier, as sent by
            // OnSnapEvent on the other client.
            TransformSynchronizationProvider transformSync = FindTransformSynchronizerId(transformSyncId);

            if (transformSync == null)
            {
                Debug.LogError($"Could not find transform synchronizer with id {transformSyncId}");
                return;
            }
            
            Grabbable grabbable = transformSync.GetComponent<Grabbable>();

            if (grabbable == null)
            {
                Debug.LogError($"Could not find grabbable component on transform synchronizer {transformSync.name}");
                return;
            }
            
            SnapZone snapZone = _provider.GetComponent<SnapZone>();
            
            if (snapZone == null)
            {
                Debug.LogError($"Could not find snap zone component on snap zone synchronizer {_provider.name}");
                return;
            }
            
            Debug.Log($"Received snap event for snap zone {snapZone.name} with grabbable {grabbable.name}");
            
            GrabGrabbableWithoutNotify(snapZone, grabbable);
        }

        private void OnRemoteSnapZoneDetach(object[] data)
        {
            if((string)data[1] != _provider.Identifier)
                return;
            
            SnapZone snapZone = _provider.GetComponent<SnapZone>();
            
            if (snapZone == null)
            {
                Debug.LogError($"Could not find snap zone component on snap zone synchronizer {_provider.name}");
                return;
            }
            
            Debug.Log($"Received detach event for snap zone {snapZone.name}");
            
            ReleaseAllWithoutNotify(snapZone);
        }
        
        private void GrabGrabbableWithoutNotify(SnapZone snapZone, Grabbable grabbable)
        {
            // The provider's events are off only for the duration of the SnapZone call and are
            // turned back on right after it.
            _provider.EnableEvents(false);
            snapZone.GrabGrabbable(grabbable);
            _provider.EnableEvents(true);
        }
        
        private void ReleaseAllWithoutNotify(SnapZone snapZone)
        {
            _provider.EnableEvents(false);
            snapZone.ReleaseAll();
            _provider.EnableEvents(true);
        }
        
        private TransformSynchronizationProvider FindTransformSynchronizerId(string identifier)
        {
            // For a provider used only by an interactable, the search is limited to the providers
            // of its own extension. FirstOrDefault gives null when none matches, and the caller
            // logs that as an error.
            if (_provider.IsOnlyUsedByInteractable)
            {
                return
                    (TransformSynchronizationProvider)_provider.Extension.SynchronizationProviders
                        .FirstOrDefault(x => x.Identifier == identifier);
            }

            return NetworkExtension.GetSynchronizationProvider<TransformSynchronizationProvider>(identifier);
        }
    }
}
