using System;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.Scenario;
using Echo.Shared.Player;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// What the Explore app shares with the session: the storage a host hands its guests and the
    /// scenario that is to be loaded. It follows the room of a team session, which the guide opens.
    /// </summary>
    public class ExploreMultiplayerSystem : EchoSystem, ILobbyCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        /// <summary>
        /// Asks the app to change the scenario's state, such as to start loading it.
        /// </summary>
        public event Action<ScenarioStateChangeRequest> ScenarioStateChangeRequested;
        public event Action JoinedRoom;
        public event Action LeftRoom;
        public event Action<LobbySceneLoadType> LobbySceneLoadEvent;

        /// <summary>
        /// Raised when the guide leaves the session; this client then leaves the room too.
        /// </summary>
        public event Action GuideLeftRoom;

        /// <summary>
        /// The storage of the session's content, as the host shares it.
        /// </summary>
        public AddressableContentInfo SharedAddressableInfo { get; set; }

        /// <summary>
        /// The scenario the session loads.
        /// </summary>
        public ScenarioLoadInfo SharedScenarioLoadInfo { get; private set; }

        /// <summary>
        /// True from the guide's leaving until this client is out of the room.
        /// </summary>
        public bool IsLeavingGuide { get; private set; }

        /// <summary>
        /// The rooms of the lobby, kept up to date from Photon's changes.
        /// </summary>
        public RoomList RoomList { get; } = new RoomList();

        private int _guideActorNumber;

        private void Awake() => PhotonNetwork.PrefabPool = new AddressablePunPrefabPool();

        private void OnEnable() => PhotonNetwork.AddCallbackTarget(this);

        private void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        /// <summary>
        /// Sets the scenario to load and asks the app to start loading it.
        /// </summary>
        public void RequestScenarioLoad(ScenarioLoadInfo loadInfo)
        {
            SharedScenarioLoadInfo = loadInfo;
            ScenarioStateChangeRequested?.Invoke(ScenarioStateChangeRequest.SCENARIO_LOAD_STARTED);
        }

        /// <summary>
        /// The scenario the guide shares with the room, in the room's play mode.
        /// </summary>
        public static ScenarioLoadInfo GetRoomScenarioLoadInfo()
        {
            ScenarioLoadInfo shared = JsonConvert.DeserializeObject<ScenarioLoadInfo>(PUNSession.GetRoomProperty<string>(PUNSession.SCENARIO_LOAD_INFO_PROPERTY));
            shared.playMode = (ScenarioPlayMode)PUNSession.GetRoomProperty<int>(PUNSession.SCENARIO_PLAY_MODE_PROPERTY);
            return shared;
        }

        /// <summary>
        /// When each participant plays the scenario on their own, the other players are hidden.
        /// </summary>
        public void DisablePlayerEnabledStateIfIndividualPlayMode()
        {
            if (SharedScenarioLoadInfo.playMode != ScenarioPlayMode.INDIVIDUAL)
            {
                return;
            }
            foreach (PlayerProxyBehaviour proxy in FindObjectsByType<PlayerProxyBehaviour>(FindObjectsSortMode.None))
            {
                if (!proxy.View.IsMine)
                {
                    proxy.OverrideVisibility(PlayerVisibility.NONE);
                }
            }
        }

        /// <summary>
        /// The guide opens the session's room, so it is the master client when a participant joins.
        /// </summary>
        public void OnJoinedRoom()
        {
            _guideActorNumber = PhotonNetwork.MasterClient.ActorNumber;
            string contentInfo = PUNSession.GetRoomProperty<string>(PUNSession.ADDRESSABLE_CONTENT_INFO_PROPERTY);
            if (contentInfo != null)
            {
                SharedAddressableInfo = AddressableContentInfo.FromJson(contentInfo, true);
            }
            if (PUNSession.GetRoomProperty<string>(PUNSession.SCENARIO_LOAD_INFO_PROPERTY) != null)
            {
                SharedScenarioLoadInfo = GetRoomScenarioLoadInfo();
            }
            if (EchoExplore.UserType == ExploreUserType.GUEST)
            {
                LoadSharedContentCatalog();
                return;
            }
            JoinedRoom?.Invoke();
        }

        /// <summary>
        /// A guest plays from the host's storage, so its catalog is loaded before the guest's
        /// content flow runs: downloaded when online, from the cache when offline.
        /// </summary>
        private void LoadSharedContentCatalog()
        {
            UserInOrganization storage = new UserInOrganization().SetProperties(SharedAddressableInfo);
            AddressableContentSystem addressables = EchoApp.GetSharedSystem<AddressableContentSystem>();
            bool started = EchoApp.GetSharedSystem<ConnectionSystem>().HasConnection
                ? addressables.DownloadContentCatalog(storage, _ => JoinedRoom?.Invoke())
                : addressables.LoadContentCatalog(storage, _ => JoinedRoom?.Invoke());
            if (!started)
            {
                JoinedRoom?.Invoke();
            }
        }

        public void OnLeftRoom()
        {
            IsLeavingGuide = false;
            LeftRoom?.Invoke();
        }

        public void OnPlayerLeftRoom(Player otherPlayer)
        {
            if (otherPlayer.ActorNumber != _guideActorNumber)
            {
                return;
            }
            IsLeavingGuide = true;
            GuideLeftRoom?.Invoke();
            PhotonNetwork.LeaveRoom();
        }

        public void OnRoomListUpdate(System.Collections.Generic.List<RoomInfo> roomList) => RoomList.Update(roomList);

        public void OnCreatedRoom() { }

        public void OnCreateRoomFailed(short returnCode, string message) { }

        public void OnJoinRoomFailed(short returnCode, string message) { }

        public void OnPlayerEnteredRoom(Player newPlayer) { }

        public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }

        public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }

        public void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
