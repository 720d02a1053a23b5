using System.Text;
using Echo.AI;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;

namespace Echo.Networking
{
    /// <summary>
    /// Raises the session's Photon events.
    /// </summary>
    public static class EchoNetwork
    {
        private static readonly RaiseEventOptions ToAll = new() { Receivers = ReceiverGroup.All };

        /// <summary>
        /// An AI character's action for every client, the sender too: [view id, UTF-8 JSON of the action].
        /// </summary>
        public static void RaiseAIAction(int viewId, AICharacterAction action)
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(action));
            PhotonNetwork.RaiseEvent((byte)MultiplayerEvent.AI_ACTION, new object[] { viewId, json }, ToAll, SendOptions.SendReliable);
        }
    }
}
