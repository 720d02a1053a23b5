/*
 * Checks that snapping an item into a VR snap zone and detaching it are shared through
 * NETWORK_EXTENSION_UPDATE events. The constructor opens an offline room and records each raised
 * event addressed to the other clients as its code followed by its payload. Updates from another
 * client are imitated by raising the same event to all receivers; this client then receives and
 * applies them, and the recorder skips them. Zones and grabbables are matched by the identifiers
 * of their synchronization providers.
 */
using System.Collections.Generic;
using System.Linq;
using BNG;
using Echo.Networking;
using Echo.Scenario.Extension;
using Echo.Shared.ThirdParty;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class SnapZoneSyncTests : EngineTest
    {
        /// <summary>What this client sent to the others.</summary>
        private readonly List<object[]> _sentToOthers = new List<object[]>();

        /// <summary>In the session's room, recording the events sent to the other clients.</summary>
        public SnapZoneSyncTests()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("Session");
            EngineLoop.Step();
            PhotonNetwork.EventRaised += (data, options) =>
            {
                // Only sends to Others are recorded, each entry being the event code followed by
                // the payload items, so imitated remote updates sent to All stay out.
                if (options.Receivers == ReceiverGroup.Others) _sentToOthers.Add(new object[] { data.Code }.Concat((object[])data.CustomData).ToArray());
            };
        }

        /// <summary>An interactable with a network extension holding a VR snap zone and, if named, an object of its own.</summary>
        private static SnapZone NewInteractableWithZone(string zoneId, bool onlyUsedByInteractable = false, string ownObjectId = null)
        {
            GameObject interactable = NewObject("Interactable " + zoneId);
            GameObject zone = NewObject("Zone", interactable.transform);
            var snapZone = zone.AddComponent<SnapZone>();
            // When set, onlyUsedByInteractable limits the zone to grabbables under the same
            // interactable, as the second test shows.
            Add<VRIFSnapZoneSynchronizationProvider>(zone, "_identifier", zoneId, "_isOnlyUsedByInteractable", onlyUsedByInteractable);
            zone.SetActive(true);
            if (ownObjectId != null) NewGrabbable(ownObjectId, interactable.transform);
            interactable.AddComponent<NetworkExtension>();
            interactable.SetActive(true);
            return snapZone;
        }

        /// <summary>A grabbable known across clients by its transform provider's identifier.</summary>
        private static Grabbable NewGrabbable(string identifier, Transform parent = null)
        {
            GameObject go = NewObject(identifier, parent);
            var grabbable = go.AddComponent<Grabbable>();
            Add<TransformSynchronizationProvider>(go, "_identifier", identifier);
            go.SetActive(true);
            return grabbable;
        }

        /// <summary>An update of another client as it reaches this one.</summary>
        private void RaiseFromOtherClient(params object[] update)
        {
            // ReceiverGroup.All delivers the update to this client, and the step lets it be
            // handled.
            PhotonNetwork.RaiseEvent((byte)MultiplayerEvent.NETWORK_EXTENSION_UPDATE, update, new RaiseEventOptions { Receivers = ReceiverGroup.All }, SendOptions.SendReliable);
            EngineLoop.Step();
        }

        [Fact]
        public void M6_ALocalSnapAndDetachAreSentAndTheOthersAreAppliedWithoutSendingThemBack()
        {
            SnapZone slot = NewInteractableWithZone("slot-1");
            Grabbable battery = NewGrabbable("battery-1");

            slot.GrabGrabbable(battery);
            slot.ReleaseAll();
            // A snap sends the zone and item identifiers and a detach sends only the zone
            // identifier, each after the event code.
            Assert.Equal(new[]
            {
                new object[] { (byte)14, (byte)NetworkExtensionUpdate.SNAP_ZONE_SNAP, "slot-1", "battery-1" },
                new object[] { (byte)14, (byte)NetworkExtensionUpdate.SNAP_ZONE_DETACH, "slot-1" },
            }, _sentToOthers);

            _sentToOthers.Clear();
            // A remote snap puts the battery in the zone at its position and a remote detach
            // empties it; neither is sent back.
            RaiseFromOtherClient((byte)NetworkExtensionUpdate.SNAP_ZONE_SNAP, "slot-1", "battery-1");
            Assert.Same(battery, slot.HeldItem);
            Assert.Equal(slot.transform.position, battery.transform.position);
            RaiseFromOtherClient((byte)NetworkExtensionUpdate.SNAP_ZONE_DETACH, "slot-1");
            Assert.Null(slot.HeldItem);
            Assert.Empty(_sentToOthers);

            // A later local snap is sent again, so applying remote updates does not silence local
            // ones.
            slot.GrabGrabbable(battery);
            Assert.Single(_sentToOthers);
        }

        [Fact]
        public void M6_AZoneOfItsInteractableOnlyTakesThatInteractablesObjectsAndOtherZonesIgnoreTheUpdate()
        {
            SnapZone slot = NewInteractableWithZone("slot-1", true, "battery-own");
            SnapZone shelf = NewInteractableWithZone("shelf");
            // The shelf is moved away so the two zones are not at the same point.
            shelf.transform.position = new Vector3(2, 0, 0);
            Grabbable own = slot.transform.parent.GetComponentInChildren<Grabbable>(), loose = NewGrabbable("battery-loose");

            // A loose item sent to an own-only zone is refused, while the interactable's own item
            // is taken and the other zone stays empty.
            RaiseFromOtherClient((byte)NetworkExtensionUpdate.SNAP_ZONE_SNAP, "slot-1", "battery-loose");
            Assert.Null(slot.HeldItem);
            RaiseFromOtherClient((byte)NetworkExtensionUpdate.SNAP_ZONE_SNAP, "slot-1", "battery-own");
            Assert.Same(own, slot.HeldItem);
            Assert.Null(shelf.HeldItem);

            // An update naming the shelf is applied to the shelf alone.
            RaiseFromOtherClient((byte)NetworkExtensionUpdate.SNAP_ZONE_SNAP, "shelf", "battery-loose");
            Assert.Same(loose, shelf.HeldItem);
            Assert.Same(own, slot.HeldItem);
        }
    }
}
