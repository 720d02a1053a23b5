/*
 * Syncs AI character actions across a Photon room. Locally processed actions are upper-cased and
 * parsed into AICharacterActionType: point and explain are handled here, while highlight is sent
 * through EchoNetwork with this view's ID. Each instance listens for network events, keeps only
 * code 23 events addressed to its own PhotonView, decodes the UTF-8 JSON action and applies it if
 * it is a highlight. The listener is attached in Awake and detached in OnDestroy.
 */
using Echo.Networking;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using Utilities.Extensions;
using System;
using System.Text;
using UnityEngine.Assertions;

namespace Echo.AI
{
    public class AIMultiplayerActionBehaviour : AIActionBehaviour, IAIMultiplayerBehaviour
    {
        private PhotonView _photonView;

        protected override void Awake()
        {
            base.Awake();

            _photonView = GetComponent<PhotonView>();

            PhotonNetwork.NetworkingClient.EventReceived += OnMultiplayerEventReceived;
        }

        private void OnDestroy()
        {
            // The networking client is static and outlives this component, so without this it
            // would keep calling into a destroyed object.
            PhotonNetwork.NetworkingClient.EventReceived -= OnMultiplayerEventReceived;
        }

        public void OnOwnerChanged(Player newOwner, Player previousOwner)
        {
            // When this client becomes owner, a pointing pose left on is cleared.
            if (newOwner.IsLocal && _animator.GetBool(PointAnimationId))
                _animator.SetBool(PointAnimationId, false);
        }

        public bool CanBeTakenOverForConversation()
        {
            // Another player can take the character over only while no action is in progress.
            return !IsBusy;
        }

        protected override void OnResponseActionProcessed(AICharacterAction action)
        {
            string actionString = action.action.ToUpperInvariant();

            if (!Enum.TryParse(typeof(AICharacterActionType), actionString, out var typeObject))
            {
                UnityEngine.Debug.LogError($"Failed to parse action {action.action}.");
                return;
            }

            // Parsed values other than these three do nothing.
            switch ((AICharacterActionType) typeObject)
            {
                case AICharacterActionType.POINT:
                    OnPointActionProcessed(action);
                    break;
                
                case AICharacterActionType.HIGHLIGHT:
                    EchoNetwork.RaiseAIAction(_photonView.ViewID, action);
                    break;
                
                case AICharacterActionType.EXPLAIN:
                    OnExplainActionProcessed(action);
                    break;
            }
        }

        private void OnMultiplayerAIActionEventReceived(AICharacterAction action)
        {
            string actionString = action.action.ToUpperInvariant();

            if (!Enum.TryParse(typeof(AICharacterActionType), actionString, out var typeObject))
            {
                UnityEngine.Debug.LogError($"Failed to parse action {action.action}.");
                return;
            }

            switch ((AICharacterActionType) typeObject)
            {
                // Only highlights arriving from the network are applied; point and explain are
                // acted on solely by the client that processed them.
                case AICharacterActionType.HIGHLIGHT:
                    OnHighlightActionProcessed(action);
                    break;
            }
        }
        
        private void OnMultiplayerEventReceived(EventData eventData)
        {
            if (eventData.Code != 23)
                return;
            
            // The payload holds the target view ID at index 0 and the action's UTF-8 JSON bytes at
            // index 1; every instance gets each event, so the ID check drops those meant for other
            // characters.
            object[] data = (object[])eventData.CustomData;
            int viewID = (int)data[0];
            
            if (_photonView.ViewID != viewID)
                return;
            
            byte[] messageBytes = (byte[])data[1];
            string json = Encoding.UTF8.GetString(messageBytes);
            AICharacterAction action = JsonConvert.DeserializeObject<AICharacterAction>(json);

            OnMultiplayerAIActionEventReceived(action);
        }
    }
}
