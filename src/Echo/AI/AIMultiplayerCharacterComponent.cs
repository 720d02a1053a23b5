using System.Linq;
using Echo.Scenario;
using Newtonsoft.Json;
using OpenAI.Assistants;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// A character shared by the players of a team session: every client sets it up from its
    /// instantiation data, the player conversing with it owns its view, and ownership changes are
    /// fanned out to its IAIMultiplayerBehaviours.
    /// </summary>
    [RequireComponent(typeof(PhotonView))]
    public class AIMultiplayerCharacterComponent : AILocalCharacterComponent, IPunInstantiateMagicCallback, IPunOwnershipCallbacks
    {
        private IAIMultiplayerBehaviour[] _multiplayerBehaviours;
        private PhotonView _photonView;
        private bool _isChangingOwner;

        /// <summary>
        /// True from a take-over request until the ownership change arrives.
        /// </summary>
        public override bool IsChangingOwner => _isChangingOwner;

        protected override void Awake()
        {
            base.Awake();
            _photonView = GetComponent<PhotonView>();
            _multiplayerBehaviours = GetComponents<IAIMultiplayerBehaviour>();
        }

        private void OnEnable() => PhotonNetwork.AddCallbackTarget(this);

        private void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        /// <summary>
        /// The instantiation data is the JSON of the assistant, the character and the session data.
        /// </summary>
        public static object[] GetInstantiationData(AssistantResponse assistant, AICharacterData characterData, AICharacterSessionData sessionData)
        {
            return new object[] { JsonConvert.SerializeObject(assistant), JsonConvert.SerializeObject(characterData), JsonConvert.SerializeObject(sessionData) };
        }

        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            object[] data = info.photonView.InstantiationData;
            OnLocalInstantiate(JsonConvert.DeserializeObject<AssistantResponse>((string)data[0]),
                JsonConvert.DeserializeObject<AICharacterData>((string)data[1]), JsonConvert.DeserializeObject<AICharacterSessionData>((string)data[2]));
        }

        public override bool IsOwnedByMe()
        {
            return _photonView.IsMine;
        }

        public override bool CanTakeOverConversation()
        {
            return _multiplayerBehaviours.All(behaviour => behaviour.CanBeTakenOverForConversation());
        }

        public override void TakeOverConversation()
        {
            _isChangingOwner = true;
            _photonView.RequestOwnership();
        }

        /// <summary>
        /// The view's ownership option decides: the character's view is taken over, not requested.
        /// </summary>
        public void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer)
        {
        }

        public void OnOwnershipTransfered(PhotonView targetView, Player previousOwner)
        {
            if (targetView != _photonView)
                return;

            _isChangingOwner = false;
            foreach (IAIMultiplayerBehaviour behaviour in _multiplayerBehaviours)
                behaviour.OnOwnerChanged(targetView.Owner, previousOwner);
        }
    }
}
