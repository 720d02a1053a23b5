// Stand-in for Photon.Realtime (Photon's client API): players, rooms, event options, the client's event stream and the callback interfaces.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();

        /// <summary>Who gets the event; ignored when TargetActors is set.</summary>
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    public class RoomOptions
    {
        public Hashtable CustomRoomProperties;
    }

    /// <summary>The client's connection; raised events arrive through EventReceived.</summary>
    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        internal void OnEvent(EventData data) => EventReceived?.Invoke(data);
    }

    public class Player
    {
        public Player(int actorNumber, string nickName) : this(actorNumber, nickName, false) { }

        internal Player(int actorNumber, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            NickName = nickName ?? string.Empty;
            IsLocal = isLocal;
        }

        /// <summary>-1 until the player is in a room.</summary>
        public int ActorNumber { get; internal set; }

        public string NickName { get; set; }

        public bool IsLocal { get; }

        public bool IsMasterClient => PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.MasterClientId == ActorNumber;

        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>Applied at once; in a room the callback targets get OnPlayerPropertiesUpdate.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            CustomProperties.Merge(propertiesToSet);
            if (PhotonNetwork.CurrentRoom?.Players.ContainsValue(this) == true)
            {
                PhotonNetwork.Fire<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(this, propertiesToSet));
            }

            return true;
        }
    }

    /// <summary>A room as listed in the lobby.</summary>
    public class RoomInfo
    {
        public RoomInfo(string name, Hashtable customProperties, bool removedFromList = false)
        {
            Name = name;
            CustomProperties = customProperties ?? new Hashtable();
            RemovedFromList = removedFromList;
        }

        public string Name { get; }

        public Hashtable CustomProperties { get; }

        /// <summary>True in a lobby update when the room is gone.</summary>
        public bool RemovedFromList { get; }
    }

    /// <summary>The room the client is in.</summary>
    public class Room : RoomInfo
    {
        internal Room(string name) : base(name, new Hashtable()) { }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        public int PlayerCount => Players.Count;

        public int MasterClientId { get; internal set; }

        /// <summary>Applied at once; the callback targets get OnRoomPropertiesUpdate.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            CustomProperties.Merge(propertiesToSet);
            if (this == PhotonNetwork.CurrentRoom) PhotonNetwork.Fire<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(propertiesToSet));
            return true;
        }
    }

    public interface ILobbyCallbacks
    {
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    /// <summary>OnPlayerLeftRoom and OnMasterClientSwitched never fire; OnPlayerEnteredRoom only for the players the host adds (PhotonNetwork.AddRemotePlayer, InstantiateAsRemote).</summary>
    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }
}
