// Stand-in for Photon.Pun.PhotonNetwork (Photon's game server client): one client alone in a local room, as in offline mode; it is the master client (the host may add players of other clients: AddRemotePlayer, InstantiateAsRemote).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        private static readonly List<object> s_Targets = new List<object>();
        private static readonly List<GameObject> s_Instantiated = new List<GameObject>();
        private static bool s_Offline;
        private static int s_ViewCount;

        static PhotonNetwork() => EngineLoop.Resetting += Reset;

        public static LoadBalancingClient NetworkingClient { get; private set; } = new LoadBalancingClient();

        /// <summary>Makes and removes the objects of Instantiate and Destroy.</summary>
        public static IPunPrefabPool PrefabPool { get; set; }

        public static Player LocalPlayer { get; private set; } = new Player(-1, null, true);

        public static Room CurrentRoom { get; private set; }

        /// <summary>Host side: the RPCs this client sent that reach other players in the room, oldest first.</summary>
        public static List<(PhotonView View, string Method, object[] Parameters)> SentToOthers { get; } = new List<(PhotonView, string, object[])>();

        public static string NickName
        {
            get => LocalPlayer.NickName;
            set => LocalPlayer.NickName = value;
        }

        /// <summary>Connected only in offline mode: there is no server.</summary>
        public static bool IsConnectedAndReady => s_Offline;

        public static bool InRoom => CurrentRoom != null;

        public static Player MasterClient => CurrentRoom != null ? CurrentRoom.Players[CurrentRoom.MasterClientId] : s_Offline ? LocalPlayer : null;

        public static bool IsMasterClient => s_Offline || LocalPlayer.IsMasterClient;

        /// <summary>Setting it connects without a server ; clearing it disconnects.</summary>
        public static bool OfflineMode
        {
            get => s_Offline;
            set
            {
                if (value == s_Offline) return;
                if (!value) LeaveRoomNow();
                s_Offline = value;
            }
        }

        public static void AddCallbackTarget(object target)
        {
            if (!s_Targets.Contains(target)) s_Targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => s_Targets.Remove(target);

        /// <summary>The room is made on the next frame (OnCreatedRoom, OnJoinedRoom) with the local player as actor 1 and master client.</summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            if (!s_Offline || InRoom)
            {
                Debug.LogError("CreateRoom failed: the client is not connected to the master server or is already in a room.");
                return false;
            }

            EngineLoop.Post(() =>
            {
                var room = new Room(roomName ?? Guid.NewGuid().ToString());
                room.CustomProperties.Merge(roomOptions?.CustomRoomProperties);
                LocalPlayer.ActorNumber = 1;
                room.Players[LocalPlayer.ActorNumber] = LocalPlayer;
                room.MasterClientId = LocalPlayer.ActorNumber;
                CurrentRoom = room;
                Fire<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
                Fire<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
            });
            return true;
        }

        /// <summary>Offline, joining makes the room; online no room of another client exists, so the join fails.</summary>
        public static bool JoinRoom(string roomName)
        {
            if (s_Offline) return CreateRoom(roomName);
            Later<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(32758, "Game does not exist"));
            return false;
        }

        /// <summary>Leaves at once (the network objects are destroyed); OnLeftRoom follows on the next frame.</summary>
        public static bool LeaveRoom()
        {
            if (!LeaveRoomNow()) return false;
            Later<IMatchmakingCallbacks>(t => t.OnLeftRoom());
            return true;
        }

        private static bool LeaveRoomNow()
        {
            if (CurrentRoom == null) return false;
            foreach (GameObject go in s_Instantiated.ToArray())
            {
                if (go) PrefabPool.Destroy(go);
            }

            s_Instantiated.Clear();
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
            return true;
        }

        /// <summary>The pool makes the object inactive; its views get ids and the local owner, then it is activated and told OnPhotonInstantiate.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError($"PhotonNetwork.Instantiate of '{prefabName}' failed: the client is not in a room.");
                return null;
            }

            return Spawn(LocalPlayer, prefabName, position, rotation, data);
        }

        /// <summary>Host knob: another client in the room as that actor (entering it first if new) instantiates the prefab, as it reaches this client.</summary>
        public static GameObject InstantiateAsRemote(int actorNumber, string prefabName, Vector3 position, Quaternion rotation)
        {
            if (!CurrentRoom.Players.TryGetValue(actorNumber, out Player player))
            {
                player = AddRemotePlayer(null, actorNumber);
            }

            return Spawn(player, prefabName, position, rotation, null);
        }

        private static GameObject Spawn(Player owner, string prefabName, Vector3 position, Quaternion rotation, object[] data)
        {
            GameObject go = PrefabPool.Instantiate(prefabName, position, rotation);
            foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.ViewID = owner.ActorNumber * 1000 + ++s_ViewCount;
                view.m_OwnerActorNr = owner.ActorNumber;
                view.InstantiationData = data;
            }

            s_Instantiated.Add(go);
            go.SetActive(true);
            var info = new PhotonMessageInfo(owner, go.GetComponent<PhotonView>());
            foreach (IPunInstantiateMagicCallback callback in go.GetComponents<IPunInstantiateMagicCallback>())
            {
                callback.OnPhotonInstantiate(info);
            }

            return go;
        }

        public static void Destroy(GameObject targetGo)
        {
            s_Instantiated.Remove(targetGo);
            PrefabPool.Destroy(targetGo);
        }

        /// <summary>Host knob: each event this client raises, as the server gets it (also those no local target receives).</summary>
        public static event Action<EventData, RaiseEventOptions> EventRaised;

        /// <summary>Delivered to the local client on the next frame when it is among the receivers (All, MasterClient or listed in TargetActors).</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            RaiseEventOptions options = raiseEventOptions ?? RaiseEventOptions.Default;
            bool toLocal = options.TargetActors != null
                ? options.TargetActors.Contains(LocalPlayer.ActorNumber)
                : options.Receivers != ReceiverGroup.Others;
            var data = new EventData { Code = eventCode, CustomData = eventContent, Sender = LocalPlayer.ActorNumber };
            EventRaised?.Invoke(data, options);
            if (toLocal)
            {
                EngineLoop.Post(() => NetworkingClient.OnEvent(data));
            }

            return true;
        }

        /// <summary>Host knob: another client's player joins the current room, by default with the next actor number (OnPlayerEnteredRoom follows).</summary>
        public static Player AddRemotePlayer(string nickName, int actorNumber = 0)
        {
            var player = new Player(actorNumber > 0 ? actorNumber : CurrentRoom.Players.Keys.Max() + 1, nickName);
            CurrentRoom.Players[player.ActorNumber] = player;
            Fire<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(player));
            return player;
        }

        /// <summary>Calls the callback on every registered target of that kind; exceptions are logged, as Photon's dispatch does.</summary>
        internal static void Fire<T>(Action<T> call)
        {
            foreach (T target in s_Targets.OfType<T>().ToArray())
            {
                try
                {
                    call(target);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void Later<T>(Action<T> call) => EngineLoop.Post(() => Fire(call));

        internal static Player GetPlayer(int actorNumber) => CurrentRoom != null && CurrentRoom.Players.TryGetValue(actorNumber, out Player player) ? player : null;

        private static void Reset()
        {
            s_Targets.Clear();
            s_Instantiated.Clear();
            SentToOthers.Clear();
            s_Offline = false;
            s_ViewCount = 0;
            NetworkingClient = new LoadBalancingClient();
            EventRaised = null;
            PrefabPool = null;
            LocalPlayer = new Player(-1, null, true);
            CurrentRoom = null;
        }
    }
}
