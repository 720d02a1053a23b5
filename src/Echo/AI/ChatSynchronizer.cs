/*
 * Initialize subscribes to Photon's event stream and DeInitialize unsubscribes. Between these
 * calls the three public methods raise events to the other players, and OnEventReceived maps
 * incoming events back to the matching board call with a false flag. The payload of each event is
 * an object array whose positions the sender and receiver must agree on.
 */
using Echo.Networking;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;

namespace Echo.AI
{
    /// <summary>
    /// Shares the chat board with the other players of the room as Photon events, the users as
    /// JSON. What arrives from them is put on the board without being sent again.
    /// </summary>
    public class ChatSynchronizer : IChatSynchronizer
    {
        /// <summary>
        /// Others only, so the sender never receives its own events and posts each line to its own
        /// board only once.
        /// </summary>
        private static readonly RaiseEventOptions ToOthers = new() { Receivers = ReceiverGroup.Others };

        private IChatMessageBoard _board;

        public void Initialize(IChatMessageBoard board)
        {
            _board = board;
            // The handler keeps this instance referenced by the networking client until
            // DeInitialize removes it.
            PhotonNetwork.NetworkingClient.EventReceived += OnEventReceived;
        }

        public void DeInitialize()
        {
            PhotonNetwork.NetworkingClient.EventReceived -= OnEventReceived;
            _board = null;
        }

        public void LoadMessage(ChatUser ai, ChatUser player)
        {
            // Payload is [ai, player], the order OnEventReceived reads back.
            Raise(MultiplayerEvent.AI_CHAT_LOADING, ToJson(ai), ToJson(player));
        }

        public void CancelMessageLoad(ChatUser ai)
        {
            Raise(MultiplayerEvent.AI_CHAT_LOADING_CANCELLED, ToJson(ai));
        }

        public void PostMessage(ChatUser from, ChatUser to, string message)
        {
            // Payload is [from, to, text]; the text is sent as a plain string.
            Raise(MultiplayerEvent.AI_CHAT_MESSAGE, ToJson(from), ToJson(to), message);
        }

        private void OnEventReceived(EventData data)
        {
            // Events with any other code fall through untouched, since other systems share this
            // stream.
            switch ((MultiplayerEvent)data.Code)
            {
                case MultiplayerEvent.AI_CHAT_MESSAGE:
                    object[] message = (object[])data.CustomData;
                    _board.PostMessage(FromJson(message[0]), FromJson(message[1]), (string)message[2], false);
                    break;
                case MultiplayerEvent.AI_CHAT_LOADING:
                    object[] load = (object[])data.CustomData;
                    _board.LoadMessage(FromJson(load[0]), FromJson(load[1]), false);
                    break;
                case MultiplayerEvent.AI_CHAT_LOADING_CANCELLED:
                    _board.CancelMessageLoad(FromJson(((object[])data.CustomData)[0]), false);
                    break;
            }
        }

        private static void Raise(MultiplayerEvent code, params object[] content)
        {
            // Sent reliably, so a chat line is not dropped.
            PhotonNetwork.RaiseEvent((byte)code, content, ToOthers, SendOptions.SendReliable);
        }

        /// <summary>
        /// The same converter is used both ways so a user survives the round trip.
        /// </summary>
        private static string ToJson(ChatUser user) => JsonConvert.SerializeObject(user, ChatUser.JsonConverter);

        private static ChatUser FromJson(object json) => JsonConvert.DeserializeObject<ChatUser>((string)json, ChatUser.JsonConverter);
    }
}
