/*
 * Abstract base for AI characters. Concrete subclasses supply the character, session and assistant
 * data, the state flags and the conversation start, end and stop operations. The base itself
 * caches AIConversationBehaviour in Awake and forwards generic audio responses to it. Initialize
 * finds the head transform from the skin's SALSA Eyes component and parents the audio source to
 * it, and HeadTransform stays null until a subclass runs Initialize. The ownership defaults report
 * a character that is never changing owner, can always take over, and is always owned locally.
 */
using System.Threading.Tasks;
using UnityEngine;
using Echo.Scenario;
using OpenAI.Assistants;

namespace Echo.AI
{
    public abstract class AICharacterComponent : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] protected AudioSource _audioSource;
        [SerializeField] protected GameObject _skin;
        
        public Transform HeadTransform { get; private set; }
        public AudioSource LocalAudioSource => _audioSource;
        public AIConversationBehaviour ConversationBehaviour { get; private set; }
        
        public virtual bool IsChangingOwner => false;
        
        public abstract AICharacterData CharacterData { get; }
        public abstract AICharacterSessionData SessionData { get; }
        public abstract AssistantResponse AssistantData { get; }
        public abstract bool IsInitializing { get; }
        public abstract bool IsBusy { get; }
        public abstract AICharacterState State { get; }

        protected virtual void Awake()
        {
            ConversationBehaviour = GetComponent<AIConversationBehaviour>();
        }

        public abstract void StartConversation(PlayerConversationBehaviour player);

        public abstract void EndConversation();

        public abstract void StopBehaviour();

        public virtual bool CanTakeOverConversation()
        {
            return true;
        }
        
        public virtual void TakeOverConversation() { }
        
        /// <summary>
        /// Always true by default; subclasses can override it.
        /// </summary>
        public virtual bool IsOwnedByMe()
        {
            return true;
        }

        /// <summary>
        /// The request is cancelled when this component is destroyed.
        /// </summary>
        public async Task RequestGenericResponseAsync(GenericAIResponseType type)
        {
            AIConversationBehaviour conversationBehaviour = GetComponent<AIConversationBehaviour>();
            await conversationBehaviour.PostGenericResponseAudioAsync(type, destroyCancellationToken);
        }

        /// <summary>
        /// Requires _skin to carry an Eyes component and _audioSource to be assigned.
        /// </summary>
        protected virtual void Initialize()
        {
            HeadTransform = GetHeadTransformFromSkin(_skin);

            // Parent the audio source to the head
            TransformUtility.ParentAndPosition(_audioSource.transform, HeadTransform);
        }

        /// <summary>
        /// Tries to find the transform corresponding to the actor's head. Defaults to the origin if cannot be found.
        /// </summary>
        /// <param name="skin">The actor's skin, containing the salsa eyes speciality containing head bones.</param>
        private Transform GetHeadTransformFromSkin(GameObject skin)
        {
            // Falls back to the Eyes component's own transform when it lists no head bones or the
            // first bone has no transforms. Otherwise it uses the first transform of the first
            // head bone, and any later ones are ignored.
            CrazyMinnow.SALSA.Eyes speciality = skin.GetComponent<CrazyMinnow.SALSA.Eyes>();
            if (speciality.headBones.Count == 0)
            {
                return speciality.transform;
            }
            
            if (speciality.headBones[0].trans.Count == 0)
            {
                return speciality.transform;
            }
            
            return speciality.headBones[0].trans[0];
        }
    }
}
