using System.Linq;
using System.Text;
using Echo.AI;
using Echo.Scenario;
using Echo.Scenario.Extension;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Photon.Realtime;

namespace Echo.Networking
{
    /// <summary>
    /// Raises the session's Photon events. The guide (the master client) sends to every client;
    /// participants send their requests to the guide, as JSON text. A client's network-extension
    /// changes go to the other clients.
    /// </summary>
    public static class EchoNetwork
    {
        private static readonly RaiseEventOptions ToAll = new() { Receivers = ReceiverGroup.All };
        private static readonly RaiseEventOptions ToGuide = new() { Receivers = ReceiverGroup.MasterClient };
        private static readonly RaiseEventOptions ToOthers = new() { Receivers = ReceiverGroup.Others };

        /// <summary>
        /// An AI character's action for every client, the sender too: [view id, UTF-8 JSON of the action].
        /// </summary>
        public static void RaiseAIAction(int viewId, AICharacterAction action)
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(action));
            PhotonNetwork.RaiseEvent((byte)MultiplayerEvent.AI_ACTION, new object[] { viewId, json }, ToAll, SendOptions.SendReliable);
        }

        /// <param name="changes">UTF-8 JSON of a batch of ChangeInfo.</param>
        public static void RaiseScenarioChanged(byte[] changes)
        {
            Raise(MultiplayerEvent.SCENARIO_CHANGED, changes, ToAll);
        }

        public static void RequestParameterUpdate(JObject change)
        {
            Raise(MultiplayerEvent.PARAMETER_UPDATE_REQUEST, change.ToString(Formatting.None), ToGuide);
        }

        public static void RequestParameterUpdateCancel(JObject cancelation)
        {
            Raise(MultiplayerEvent.PARAMETER_UPDATE_CANCEL_REQUEST, cancelation.ToString(Formatting.None), ToGuide);
        }

        public static void RequestScenarioReload(ScenarioReloadType reloadType)
        {
            Raise(MultiplayerEvent.SCENARIO_RELOAD_REQUEST, (byte)reloadType, ToGuide);
        }

        /// <summary>
        /// This participant's scenario has settled after the guide's initialization.
        /// </summary>
        public static void RaiseScenarioInitialized()
        {
            Raise(MultiplayerEvent.SCENARIO_INITIALIZED, null, ToGuide);
        }

        /// <summary>
        /// A network extension's change on this client, for the other clients to apply (this one
        /// has it already): [update as a byte, the ids it concerns].
        /// </summary>
        public static void RaiseParameterNetworkExtensionUpdate(NetworkExtensionUpdate update, params string[] ids)
        {
            Raise(MultiplayerEvent.NETWORK_EXTENSION_UPDATE, new object[] { (byte)update }.Concat(ids).ToArray(), ToOthers);
        }

        private static void Raise(MultiplayerEvent code, object content, RaiseEventOptions options)
        {
            PhotonNetwork.RaiseEvent((byte)code, content, options, SendOptions.SendReliable);
        }
    }
}
