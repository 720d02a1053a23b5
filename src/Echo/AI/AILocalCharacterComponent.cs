/*
 * Drives a locally instantiated AI character through conversation states by sending each lifecycle
 * event to every IAICharacterBehaviour on the same GameObject. OnLocalInstantiate stores the
 * assistant, character and session data, then initializes, which runs the base setup before
 * handing the skin to each behaviour. Ending a conversation is deferred: a task waits on the main
 * thread until no behaviour is busy, then calls OnConversationEnd on each and goes idle. A
 * StartConversation in the meantime cancels that task and keeps the conversation going. Busy and
 * initializing are true while any behaviour reports them.
 */
using System.Threading;
using System.Threading.Tasks;
using Echo.Scenario;
using OpenAI.Assistants;
using Utilities.Async;
using UnityEngine;

namespace Echo.AI
{
    public class AILocalCharacterComponent : AICharacterComponent
    {
        /// <summary>
        /// Collected once in Awake; the order GetComponents returns is the order in which every
        /// callback is sent.
        /// </summary>
        private IAICharacterBehaviour[] _behaviours;

        private AssistantResponse _assistantData = null;
        private AICharacterSessionData _sessionData = default;
        private AICharacterData _characterData = null;

        private Task _endConversationTask = null;
        private CancellationTokenSource _endConversationTokenSource = null;

        private AICharacterState _state = 0;

        public override AssistantResponse AssistantData => _assistantData;
        public override AICharacterSessionData SessionData => _sessionData;
        public override AICharacterData CharacterData => _characterData;
        public override AICharacterState State => _state;
        public override bool IsInitializing
        {
            get
            {
                foreach (IAICharacterBehaviour behaviour in _behaviours)
                    if (behaviour.IsInitializing) 
                        return true;

                return false;
            }
        }
        public override bool IsBusy
        {
            get
            {
                foreach (IAICharacterBehaviour behaviour in _behaviours)
                    if (behaviour.IsBusy) 
                        return true;

                return false;
            }
        }
        /// <summary>
        /// True only while an end task exists and has not finished; a completed or never-started
        /// task means no end is pending.
        /// </summary>
        private bool IsEndingConversation => (_endConversationTask is not null && !_endConversationTask.IsCompleted);

        protected override void Awake()
        {
            base.Awake();
            // Must run before OnLocalInstantiate, IsBusy or IsInitializing, which all iterate this
            // array and would throw on null.
            _behaviours = GetComponents<IAICharacterBehaviour>();
        }
        
        public void OnLocalInstantiate(AssistantResponse assistant, AICharacterData characterData, AICharacterSessionData sessionData)
        {
            _assistantData = assistant;
            _characterData = characterData;
            _sessionData = sessionData;

            // Data is stored first so behaviours reading CharacterData in OnInitialize, as the
            // audio synchronizer does, see it.
            Initialize();
        }
        public override void StartConversation(PlayerConversationBehaviour player)
        {
            if (IsEndingConversation)
            {
                // A pending end is cancelled instead of restarting; behaviours never got
                // OnConversationEnd, so they are not sent OnConversationStart again.
                _endConversationTokenSource.Cancel();
            }
            else
            {
                foreach (IAICharacterBehaviour behaviour in _behaviours)
                    behaviour.OnConversationStart(player);

                Debug.Log($"[{nameof(AICharacterComponent)}] Starting conversation");
            }

            // Set in both branches; the end task checks this value after its wait to decide
            // whether to finish.
            _state = AICharacterState.IN_CONVERSATION;
        }
        public override void EndConversation()
        {
            // Repeated end requests while one is pending are ignored, unless a start cancelled it.
            if (IsEndingConversation && !_endConversationTokenSource.IsCancellationRequested)
                return;

            _state = AICharacterState.ENDING_CONVERSATION;
            
            _endConversationTokenSource?.Dispose();
            // Linking to destroyCancellationToken also cancels the wait if the component is
            // destroyed.
            _endConversationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            _endConversationTask = EndConversationAsync(_endConversationTokenSource.Token);
        }
        public override void StopBehaviour()
        {
            _state = AICharacterState.STOPPED;

            foreach (IAICharacterBehaviour behaviour in _behaviours)
                behaviour.OnStopBehaviour();
        }

        protected override void Initialize()
        {
            base.Initialize();

            foreach (IAICharacterBehaviour behaviour in _behaviours)
                behaviour.OnInitialize(_skin);
        }

        private async Task EndConversationAsync(CancellationToken cancellationToken)
        {
            // Moves to the Unity main thread so the IsBusy polling and behaviour callbacks run
            // there.
            await Awaiters.UnityMainThread;

            while (IsBusy)
            {
                // Yields once per loop and returns to the main thread before polling again; a
                // cancel from StartConversation or destruction exits without ending.
                await Task.Yield();
                
                if (cancellationToken.IsCancellationRequested)
                    return;

                await Awaiters.UnityMainThread;
            }
            
            // A StartConversation that landed after cancellation was checked still wins; state is
            // left as in conversation, or to the end request that followed it.
            if (_state == AICharacterState.IN_CONVERSATION || cancellationToken.IsCancellationRequested)
                return;
            
            // Reached only when the wait finished uncancelled and no start came in, so behaviours
            // hear of one end per completed request.
            foreach (IAICharacterBehaviour behaviour in _behaviours)
                behaviour.OnConversationEnd();

            Debug.Log($"[{nameof(AICharacterComponent)}] Ending conversation");

            _state = AICharacterState.IDLE;
        }
    }
}
