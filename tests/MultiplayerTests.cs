/*
 * Tests the Photon session helpers in PUN's offline mode. JoinRoom creates a room and steps one
 * frame so the join callbacks run before anything is asserted. The tests cover room and player
 * custom properties, including how writes behave before any room exists. They also cover how lobby
 * room-list updates merge and how new session ids are generated. Further tests check that
 * PhotonNetwork.Instantiate builds objects from registered addressable prefabs, and that a guest
 * who joins a room carrying the host's content info fetches content with the host's storage token.
 */
using System.Collections.Generic;
using Echo.Networking;
using Echo.Shared.Api;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Xunit;

namespace Echo.Tests
{
    public class MultiplayerTests : EngineTest
    {
        private static void JoinRoom(Hashtable properties = null)
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("Session", new RoomOptions { CustomRoomProperties = properties });
            EngineLoop.Step();
        }

        [Fact]
        public void M1_RoomAndPlayerPropertiesAreSharedThroughTheSessionHelpers()
        {
            StartApp(EchoAppType.EXPLORE);
            PhotonNetwork.NickName = "Trainer";
            JoinRoom();
            Player local = PhotonNetwork.LocalPlayer;

            PUNSession.SetRoomProperty(PUNSession.SESSION_ID_PROPERTY, "A1B2C3");
            // The two increments add 1 and then 2, so the amount read back below is 3.
            local.IncrementIntValue(PUNSession.AI_INTERACTION_AMOUNT_PROPERTY);
            local.IncrementIntValue(PUNSession.AI_INTERACTION_AMOUNT_PROPERTY, 2);
            local.SetBoolValue(PUNSession.IS_CONVERSING_WITH_AI_PROPERTY, true);

            Assert.Equal("A1B2C3", PUNSession.GetRoomProperty<string>(PUNSession.SESSION_ID_PROPERTY));
            Assert.True(PUNSession.TryGetPlayerProperty(local.ActorNumber, PUNSession.AI_INTERACTION_AMOUNT_PROPERTY, out int amount));
            Assert.Equal(3, amount);
            // The local player is the only one in the room, so reading the guide property returns
            // its own flag.
            Assert.True(PUNSession.TryGetGuideProperty(PUNSession.IS_CONVERSING_WITH_AI_PROPERTY, out bool conversing) && conversing);
            Assert.Equal(1, local.GetNumberInRoom());
            Assert.Equal("Trainer", PUNSession.GetUsername(local));
        }

        [Fact]
        public void M1_OutsideARoomWritesAreDroppedAndOnlyTheGuideReadsItsOwnProperties()
        {
            StartApp(EchoAppType.EXPLORE);
            // No room has been joined, so the writes below are dropped. The guide read fails even
            // though the local player's flag was set.
            PhotonNetwork.LocalPlayer.SetBoolValue(PUNSession.IS_CONVERSING_WITH_AI_PROPERTY, true);

            PUNSession.SetRoomProperty(PUNSession.SESSION_ID_PROPERTY, "A1B2C3");
            PUNSession.SetGuideProperty(PUNSession.LANGUAGE_PROPERTY, "nl");

            Assert.Null(PUNSession.GetRoomProperty<string>(PUNSession.SESSION_ID_PROPERTY));
            Assert.False(PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(PUNSession.LANGUAGE_PROPERTY));
            Assert.False(PUNSession.TryGetGuideProperty(PUNSession.IS_CONVERSING_WITH_AI_PROPERTY, out bool _));
        }

        [Fact]
        public void M2_TheLobbyListMergesChangesAndSessionIdsAreUnique()
        {
            StartApp(EchoAppType.EXPLORE);
            RoomInfo Room(string name, string sessionId, bool removed = false) =>
                new RoomInfo(name, new Hashtable { { PUNSession.SESSION_ID_PROPERTY, sessionId } }, removed);
            var multiplayer = EchoExplore.multiplayer;

            multiplayer.OnRoomListUpdate(new List<RoomInfo> { Room("EchoRoom1", "AAAAAA"), Room("EchoRoom2", "BBBBBB") });
            // The second update marks EchoRoom1 as removed, which drops it from the merged list
            // and leaves EchoRoom2.
            multiplayer.OnRoomListUpdate(new List<RoomInfo> { Room("EchoRoom1", "AAAAAA", true) });

            Assert.Null(multiplayer.RoomList.FindRoomWithCustomProperty(PUNSession.SESSION_ID_PROPERTY, "AAAAAA"));
            Assert.Equal("EchoRoom2", multiplayer.RoomList.FindRoomWithCustomProperty(PUNSession.SESSION_ID_PROPERTY, "BBBBBB").Name);
            string sessionId = multiplayer.RoomList.GetOriginalSessionIdForRoom();
            // A new session id is six uppercase hex digits and differs from every id in the list;
            // here BBBBBB is the only one left.
            Assert.Matches("^[0-9A-F]{6}$", sessionId);
            Assert.NotEqual("BBBBBB", sessionId);
        }

        private class AwakeProbe : MonoBehaviour
        {
            /// <summary>
            /// The value -1 means Awake never ran; otherwise it holds the view id as it was during
            /// Awake.
            /// </summary>
            public int viewIdAtAwake = -1;

            private void Awake() => viewIdAtAwake = GetComponent<PhotonView>().ViewID;
        }

        [Fact]
        public void M3_NetworkObjectsAreMadeFromAddressablePrefabsAndWakeAfterTheirViewsAreSet()
        {
            StartApp(EchoAppType.EXPLORE);
            var prefab = new GameObject("Avatar");
            prefab.AddComponent<PhotonView>();
            prefab.AddComponent<AwakeProbe>();
            Addressables.RegisterAsset("Prefabs/Avatar", prefab);
            JoinRoom();

            // The prefab is looked up by its addressable key. The clone is a new object whose
            // Awake already saw a positive view id, and the prefab itself remains active.
            GameObject avatar = PhotonNetwork.Instantiate("Prefabs/Avatar", new Vector3(1, 0, 2), Quaternion.identity);

            Assert.NotSame(prefab, avatar);
            Assert.Equal(new Vector3(1, 0, 2), avatar.transform.position);
            Assert.True(prefab.activeSelf);
            Assert.True(avatar.GetComponent<AwakeProbe>().viewIdAtAwake > 0);
            Assert.True(avatar.GetComponent<PhotonView>().IsMine);
        }

        [Fact]
        public void M9_AGuestJoiningAHostedSessionFetchesContentWithTheHostsStorageToken()
        {
            StartApp(EchoAppType.EXPLORE);
            UserInOrganization host = SignIn();
            string shared = new AddressableContentInfo(host, new[] { "valve" }).ToJson(true);
            // Logging out after serialising the host's content info leaves the app with no user
            // type until the room is joined.
            EchoApp.GetSharedSystem<AuthenticationSystem>().Logout();
            Assert.Equal(ExploreUserType.NONE, EchoExplore.UserType);

            JoinRoom(new Hashtable { { PUNSession.ADDRESSABLE_CONTENT_INFO_PROPERTY, shared } });

            Assert.Equal(ExploreUserType.GUEST, EchoExplore.UserType);
            Assert.Equal(new[] { "valve" }, EchoExplore.multiplayer.SharedAddressableInfo.modelIdentifiers);
            var request = UnityWebRequest.Get(host.blob_storage_url + "/demo-organisation/catalog.json");
            // The transformer rewrites the catalogue request using the host's storage token, and
            // the URL's ending confirms this.
            AddressableWebRequestTransformer.WebRequestOverrideFunc(request);
            Assert.EndsWith("catalog.json?sv=demo", request.url);
        }
    }
}
