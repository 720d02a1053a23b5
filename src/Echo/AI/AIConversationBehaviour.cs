/*
 * Runs an AI character's side of a chat exchange. It subscribes to the player's
 * ConversationProcessor when a conversation starts: streamed text goes to the shared chat message
 * board, and streamed audio clips play through the character's audio source. If no reply arrives
 * within a growing wait time, it plays a pre-generated "late reaction" as text and audio. Any
 * partial text or audio that arrives meanwhile is held back until that reaction ends. Generic
 * late, timeout and limit responses are synthesized per voice id and cached in a static dictionary
 * shared by all instances. Task fields and the two "processed" flags define IsBusy, and
 * OnInitialize must run before any conversation callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using ElevenLabs.Voices;
using Utilities.Async;
using CrazyMinnow.SALSA;
using UnityEngine.Serialization;

namespace Echo.AI
{
    /// <summary>
    /// Implements the IAICharacterBehaviour callbacks. Subclasses can override Awake, the incoming
    /// audio loop and generic audio playback, and they share the protected audio queue, animator,
    /// eyes and message board.
    /// </summary>
    public class AIConversationBehaviour : MonoBehaviour, IAICharacterBehaviour
    {
        #region Localization
        /// <summary>
        /// Each localized text gets its LocaleOverride set to the session language before it is
        /// read. The late, timeout and limit texts are synthesized into generic responses, and the
        /// wait-time text is used as a prefix in the limit feedback.
        /// </summary>
        [Header("Localization")]
        [SerializeField]
        private LocalizedString _lateResponseText;
        [SerializeField]
        private LocalizedString _timeoutResponseText;
        [SerializeField]
        private LocalizedString _interactionLimitReachedText;
        [SerializeField]
        private LocalizedString _interactionWaitTimeText;
        #endregion

        #region Settings
        [Header("Settings")]
        [SerializeField, Tooltip("The affinity percentage during a conversation.")]
        private float _affinityPercentage = 0.85f;
        [SerializeField, Tooltip("The timer range for affinity percentage during a conversation.")]
        private Vector2 _affinityTimerRange = new Vector2(1, 3);
        #endregion

        #region Fields

        /// <summary>
        /// Raised once for each action the processor reports, unless the character is STOPPED.
        /// </summary>
        public event Action<AICharacterAction> ResponseActionProcessed;

        private AICharacterComponent _characterComponent = null;

        /// <summary>
        /// Comes from the shared AIChatSystem, so every character posts to the same board; it is
        /// dereferenced without null checks after OnInitialize.
        /// </summary>
        protected AIChatMessageBoard _messageBoard = null;
        private AISystem _aiSystem = null;
        protected AudioSource _audioSource = null;
        protected Animator _animator = null;
        protected Eyes _eyes = null;
        private ChatUser _chatUser = null;
        /// <summary>
        /// Hashed once; the bool is set true while streamed reply audio plays and false when the
        /// stream loop finishes normally.
        /// </summary>
        protected static readonly int TalkAnimationId = Animator.StringToHash("Talk");

        /// <summary>
        /// Captured from the skin's Eyes in InitializeEyes, so that the eyes can return to them
        /// after each spoken reply.
        /// </summary>
        private float _defaultAffinityPercentage = 0;
        private Vector2 _defaultAffinityTimerRange = Vector2.zero;

        /// <summary>
        /// These flags are false while a reply's text or audio is still due, and they start true so
        /// an idle character is not busy. The audio loop can only exit once _responseAudioProcessed
        /// is true again.
        /// </summary>
        private bool _responseTextProcessed = true;
        protected bool _responseAudioProcessed = true;

        private string _currentRecordingDevice = null;

        /// <summary>
        /// Filled by OnPartialResponseAudioProcessed and drained one clip at a time by
        /// ProcessIncomingAudioStreamAsync.
        /// </summary>
        protected readonly Queue<AudioClip> _audioStreamQueue = new Queue<AudioClip>();
        /// <summary>
        /// Each background operation pairs a Task with its own token source. The Is... properties
        /// treat a null or completed task as not running.
        /// </summary>
        private Task _audioStreamTask = null;
        private CancellationTokenSource _audioStreamCancellationTokenSource = null;

        /// <summary>
        /// Holds partial texts, and possibly the final text, that arrive while a late reaction
        /// plays. PostPartialTextWithDelayAsync posts them in arrival order afterwards.
        /// </summary>
        private readonly Queue<string> _delayedPartialTextQueue = new Queue<string>();
        private Task _delayedPartialTextTask = null;
        private CancellationTokenSource _delayedPartialTextTokenSource = null;
        /// <summary>
        /// Passed to EnsureValidText as the reference for the final response text; it is reset when
        /// the user sends new text.
        /// </summary>
        private string _lastReceivedPartialText = null;

        private Task _voiceInitializationTask = null;
        private CancellationTokenSource _voiceInitializationCancellationTokenSource = null;

        private Task _sendLateReactionTask = null;
        private CancellationTokenSource _sendLateReactionTokenSource = null;
        
        private Task _interactionLimitReachedFeedbackTask = null;
        private CancellationTokenSource _interactionLimitReachedFeedbackTokenSource = null;

        /// <summary>
        /// Static and keyed by voice id, so every instance using the same voice shares one list.
        /// InitializeVoiceAsync loads the list only when the key is absent.
        /// </summary>
        private static readonly Dictionary<string, List<GenericAIResponse>> _genericResponses = new Dictionary<string, List<GenericAIResponse>>();

        #region LateResponse
        /// <summary>
        /// The current wait before a late reaction fires. It grows by
        /// LATE_REACTION_AWAIT_TIME_INCREMENT each time one fires, capped at
        /// _maxLateReactionAwaitTime: 5, 6, 7, 8, 8 seconds. It goes back to
        /// _minLateReactionAwaitTime when a pending send is cancelled.
        /// </summary>
        private float _lateReactionAwaitTime = 5f;
        private float _minLateReactionAwaitTime = 5f;
        private const float MIN_SHORT_LATE_REACTION_AWAIT_TIME = 5f;
        private float _maxLateReactionAwaitTime = 8f;
        private const float MAX_SHORT_LATE_REACTION_AWAIT_TIME = 8f;
        private const float LATE_REACTION_AWAIT_TIME_INCREMENT = 1f;
        private Task _lateReactionTask = null;
        private CancellationTokenSource _lateReactionTokenSource = null;
        #endregion

        /// <summary>
        /// Pause after a generic message or clip, in seconds (2000 ms when passed to Task.Delay).
        /// </summary>
        protected const float GENERIC_POST_RESPONSE_DELAY = 2f;
        #endregion

        public float AffinityPercentage => _affinityPercentage;
        public Vector2 AffinityTimerRange => _affinityTimerRange;

        /// <summary>
        /// Borrowed from the player in OnConversationStart and set to null in OnConversationEnd.
        /// Handlers that use it are only subscribed in between.
        /// </summary>
        public ConversationProcessor Processor
        {
            get;
            private set;
        }

        /// <summary>
        /// A broader check than IsProcessingIncomingConversationData: it also counts voice
        /// initialization, a pending late-reaction timer and any reply text or audio not yet fully
        /// received.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                if (IsInitializing)
                {
                    return true;
                }
                
                if (IsSendingLateReaction)
                {
                    return true;
                }

                if (IsGivingLateReaction)
                {
                    return true;
                }

                if (IsProcessingIncomingAudio)
                {
                    return true;
                }

                if (IsGivingDelayedPartialTextResponse)
                {
                    return true;
                }

                if(_messageBoard.HasPendingPartialText)
                {
                    return true;
                }

                if (!_responseTextProcessed || !_responseAudioProcessed)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True only while data for the current reply is being shown or played, or partial text is
        /// still pending on the board.
        /// </summary>
        public bool IsProcessingIncomingConversationData
        {
            get
            {
                if (IsGivingLateReaction)
                {
                    return true;
                }

                if (IsProcessingIncomingAudio)
                {
                    return true;
                }

                if (IsGivingDelayedPartialTextResponse)
                {
                    return true;
                }

                if (_messageBoard.HasPendingPartialText)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// A null task, meaning one that was never started, counts as not running.
        /// </summary>
        public bool IsInitializing => _voiceInitializationTask != null && !_voiceInitializationTask.IsCompleted;
        
        private bool IsProcessingIncomingAudio => _audioStreamTask != null && !_audioStreamTask.IsCompleted;
        private bool IsGivingDelayedPartialTextResponse => _delayedPartialTextTask != null && !_delayedPartialTextTask.IsCompleted;
        private bool IsSendingLateReaction => _sendLateReactionTask != null && !_sendLateReactionTask.IsCompleted;
        private bool IsInteractionLimitReachedFeedbackBeingGiven => _interactionLimitReachedFeedbackTask != null && !_interactionLimitReachedFeedbackTask.IsCompleted;
        public bool IsGivingLateReaction => _lateReactionTask != null && !_lateReactionTask.IsCompleted;

        #region Unity Functions

        /// <summary>
        /// Requires an AICharacterComponent on the same GameObject, which later calls rely on for
        /// ownership, state and session data.
        /// </summary>
        protected virtual void Awake()
        {
            _characterComponent = GetComponent<AICharacterComponent>();
            _aiSystem = EchoApp.GetSharedSystem<AISystem>();
        }

        #endregion

        #region Behaviour Functions

        /// <summary>
        /// The skin must carry an Animator and an Eyes component. The eyes are set up first so
        /// their default affinity values are captured before any reply changes them; chat and voice
        /// setup follow.
        /// </summary>
        public void OnInitialize(GameObject skin)
        {
            this._animator = skin.GetComponent<Animator>();

            _audioSource = _characterComponent.LocalAudioSource;

            InitializeEyes(skin);
            InitializeChat();
            InitializeVoice();
        }

        /// <summary>
        /// Every event subscribed here has a matching unsubscription in OnConversationEnd, and the
        /// two lists must stay paired. Eye tracking toward the player is set only on the locally
        /// owned copy.
        /// </summary>
        public void OnConversationStart(PlayerConversationBehaviour player)
        {
            _messageBoard.Viewer.SetAIUser(_chatUser);
            _messageBoard.TextAddedFromUserInput += OnTextAddedFromUserInput;

            Processor = player.Processor;
            Processor.QuestionTextProcessed += OnQuestionTextProcessed;
            Processor.PartialResponseTextProcessed += OnPartialResponseTextProcessed;
            Processor.ResponseTextProcessed += OnResponseTextProcessed;
            Processor.ResponseActionProcessed += OnResponseActionProcessed;
            Processor.PartialResponseAudioProcessed += OnPartialResponseAudioProcessed;
            Processor.ResponseAudioProcessed += OnResponseAudioProcessed;

            if (_characterComponent.IsOwnedByMe()) //Local
            {
                _eyes.lookTarget = player.EyesTransform;
            }
        }

        /// <summary>
        /// Unsubscribes from the processor and the board, and cancels a late reaction that is still
        /// waiting to fire. A late reaction already playing is not cancelled here.
        /// </summary>
        public void OnConversationEnd()
        {
            // A deferred end can come after the next character's start; the panel is then his.
            if (_messageBoard.Viewer.AIUser == _chatUser)
                _messageBoard.Viewer.SetAIUser(null);
            _messageBoard.TextAddedFromUserInput -= OnTextAddedFromUserInput;

            if (_characterComponent.IsOwnedByMe()) //Local
            {
                _eyes.lookTarget = null;
            }

            // Cancelling the wait also resets the escalation, so the next exchange starts from the
            // minimum delay.
            if (IsSendingLateReaction)
            {
                _sendLateReactionTokenSource.Cancel();
                _lateReactionAwaitTime = _minLateReactionAwaitTime;
            }

            Processor.QuestionTextProcessed -= OnQuestionTextProcessed;
            Processor.PartialResponseTextProcessed -= OnPartialResponseTextProcessed;
            Processor.ResponseTextProcessed -= OnResponseTextProcessed;
            Processor.ResponseActionProcessed -= OnResponseActionProcessed;
            Processor.PartialResponseAudioProcessed -= OnPartialResponseAudioProcessed;
            Processor.ResponseAudioProcessed -= OnResponseAudioProcessed;
            Processor = null;
        }

        /// <summary>
        /// Checks the running operations in this order and cancels the first one found active. It
        /// then forces both processed flags true and clears the queues, so that IsBusy can drop and
        /// the audio loop's exit condition can hold.
        /// </summary>
        public void OnStopBehaviour()
        {
            if (IsInitializing)
            {
                _voiceInitializationCancellationTokenSource.Cancel();
            }
            else if (IsSendingLateReaction)
            {
                _sendLateReactionTokenSource.Cancel();
                _lateReactionAwaitTime = _minLateReactionAwaitTime;
            }
            else if (IsGivingLateReaction)
            {
                _lateReactionTokenSource.Cancel();
            }
            else if(IsProcessingIncomingAudio)
            {
                _audioStreamCancellationTokenSource.Cancel();
            }
            else if (IsGivingDelayedPartialTextResponse)
            {
                _delayedPartialTextTokenSource.Cancel();
            }
            else if (IsInteractionLimitReachedFeedbackBeingGiven)
            {
                _interactionLimitReachedFeedbackTokenSource.Cancel();
            }
            
            // Without this, a cancelled reply would leave the flags false and IsBusy would stay
            // true.
            _responseTextProcessed = true;
            _responseAudioProcessed = true;

            // Clear queue, just in case
            _delayedPartialTextQueue.Clear();
            _audioStreamQueue.Clear();
            _audioSource.Stop();
        }

        /// <summary>
        /// The token is linked to destroyCancellationToken, so destroying the object also cancels
        /// the feedback.
        /// </summary>
        public void OnInteractionLimitReached()
        {
            // Send text to player
            _interactionLimitReachedFeedbackTokenSource = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            _interactionLimitReachedFeedbackTask = GiveInteractionLimitReachedFeedbackAsync(_interactionLimitReachedFeedbackTokenSource.Token);
        }
        #endregion

        #region Message Board
        /// <summary>
        /// Ignores input unless a scenario is playing, ownership is not changing, and this client
        /// owns the character or may take the conversation over. Past the daily limit it gives the
        /// limit feedback instead of preparing for a reply. Eye affinity is switched off in both
        /// cases.
        /// </summary>
        private void OnTextAddedFromUserInput(string text)
        {
            if (!EchoApp.GetIsPlayingScenario() || _characterComponent.IsChangingOwner)
            {
                return;
            }

            if (!_characterComponent.IsOwnedByMe() && !_characterComponent.CanTakeOverConversation())
            {
                return;
            }
            
            if (EchoApp.GetHasReachedDailyAIInteractionLimit())
            {
                OnInteractionLimitReached();
            }
            else
            {
                _messageBoard.LoadMessage(_chatUser, null, true);
                // Marks a reply text as pending. OnResponseTextProcessed or the processor's
                // cancellation sets it back.
                _responseTextProcessed = false;
                _lastReceivedPartialText = null;
                // A cancelled exchange (such as a timed-out one) sends no text any more.
                Processor.CancellationToken.Register(() => _responseTextProcessed = true);

                // The late-reaction timer is started only if this voice's late clip is loaded. Its
                // token is linked to the processor's, so cancelling the exchange also cancels the
                // wait.
                if (GetGenericResponse(GenericAIResponseType.LATE_REACTION).IsLoaded)
                {
                    _sendLateReactionTokenSource = CancellationTokenSource.CreateLinkedTokenSource(Processor.CancellationToken);
                    _sendLateReactionTask = SendLateResponseAfterAwaitAsync(_sendLateReactionTokenSource.Token);
                }
            }
            
            _eyes.useAffinity = false;
        }

        /// <summary>
        /// Disables input and shows the busy hint, waits 500 ms, then posts the limit message in
        /// the session language and plays its clip. After that it posts the time left and
        /// re-enables input. A cancellation during Task.Delay throws out of the method before
        /// anything is posted.
        /// </summary>
        private async Task GiveInteractionLimitReachedFeedbackAsync(CancellationToken cancellationToken)
        {
            Debug.Log("[PlayerConversation behaviour] Giving interaction limit reached feedback.");
            
            // Character never responded because player has reached daily AI interaction limit
            _messageBoard.EnableUserInput(false);
            _messageBoard.SetInputHint(AIChatInputHint.BUSY_CHARACTER);
            await Task.Delay(500, cancellationToken);

            string localeId = LocalizationSystem.IdentifierFromISO639(_characterComponent.SessionData.language);
            Locale locale = LocalizationSettings.AvailableLocales.GetLocale(localeId);

            _interactionLimitReachedText.LocaleOverride = locale;
            _interactionWaitTimeText.LocaleOverride = locale;

            string message = await _interactionLimitReachedText.GetLocalizedStringAsync().Task;
            string waitTimePrefix = await _interactionWaitTimeText.GetLocalizedStringAsync().Task;

            _messageBoard.PostMessageAsAI(_chatUser, message);
            await PostGenericResponseAudioAsync(GenericAIResponseType.INTERACTION_LIMIT_REACHED, cancellationToken);

            // Worked example: refresh at 18:30:00 with now at 16:15:20 gives 2:14:40, which is
            // posted as "<prefix> 2h 14m 40s.".
            TimeSpan waitTime = AISystem.GetInteractionRefreshTime() - DateTime.Now;
            string text = $"{waitTimePrefix} {waitTime.Hours}h {waitTime.Minutes}m {waitTime.Seconds}s.";

            _messageBoard.PostMessageAsAI(_chatUser, text);
            _messageBoard.EnableUserInput(true);
            _messageBoard.SetInputHint(AIChatInputHint.USAGE);
        }

        /// <summary>
        /// Does the same preparation as OnTextAddedFromUserInput for a question reported by the
        /// processor, but without the ownership or limit checks and without resetting
        /// _lastReceivedPartialText.
        /// </summary>
        private void OnQuestionTextProcessed(string text)
        {
            if (_characterComponent.State == AICharacterState.STOPPED)
            {
                return;
            }
            
            _messageBoard.LoadMessage(_chatUser, null, true);
            _responseTextProcessed = false;
            Processor.CancellationToken.Register(() => _responseTextProcessed = true);

            if (GetGenericResponse(GenericAIResponseType.LATE_REACTION).IsLoaded)
            {
                _sendLateReactionTokenSource = CancellationTokenSource.CreateLinkedTokenSource(Processor.CancellationToken);
                _sendLateReactionTask = SendLateResponseAfterAwaitAsync(_sendLateReactionTokenSource.Token);
            }
        }

        /// <summary>
        /// While a late reaction plays, partial text is queued and a drain task is started if none
        /// is running. Otherwise it goes straight to the board. For the ELEVEN_LABS processor, the
        /// first partial text also cancels a pending late-reaction timer.
        /// </summary>
        private void OnPartialResponseTextProcessed(string partialText)
        {
            if (_characterComponent.State == AICharacterState.STOPPED)
            {
                return;
            }
            
            _lastReceivedPartialText = partialText;

            if (IsGivingLateReaction)
            {
                _delayedPartialTextQueue.Enqueue(partialText);
                if (!IsGivingDelayedPartialTextResponse)
                {
                    _delayedPartialTextTokenSource = new CancellationTokenSource();
                    _delayedPartialTextTask = PostPartialTextWithDelayAsync(_delayedPartialTextTokenSource.Token);
                }
            }
            else
            {
                if (Processor.ProcessorType == ConversationProcessorType.ELEVEN_LABS && IsSendingLateReaction)
                {
                    // Cancel send late reaction task and request, since we already got our full audio
                    // Only stop if processor is NOT OpenAI, because response won't be cached yet,
                    // otherwise we will end up stopping, and starting a new request right afterwards,
                    // resulting in longer delays
                    _sendLateReactionTokenSource.Cancel();
                    _lateReactionAwaitTime = _minLateReactionAwaitTime;
                }

                _messageBoard.PostPartialMessageAsAI(_chatUser, partialText);
            }
        }

        /// <summary>
        /// Clears the pending-text flag and validates the text. In conversation, the text is either
        /// queued behind any held-back partials or posted as the end of the message directly. In
        /// any other non-STOPPED state, a running drain is cancelled and its queue dropped before
        /// the end is posted.
        /// </summary>
        private void OnResponseTextProcessed(string text)
        {
            if (_characterComponent.State == AICharacterState.STOPPED)
            {
                return;
            }

            _responseTextProcessed = true;

            // Takes the text by ref, so it may be rewritten in place using the last partial text.
            // It must run before the text is queued or posted.
            ConversationUtility.EnsureValidText(ref text, _lastReceivedPartialText);

            if (_characterComponent.State == AICharacterState.IN_CONVERSATION)
            {
                // Once a late reaction or delayed drain is active, the final text must go through
                // the queue as well. This keeps it behind the queued partials so the board order
                // is preserved; with no partial text before it, it starts the drain itself.
                if (IsGivingLateReaction || IsGivingDelayedPartialTextResponse)
                {
                    _delayedPartialTextQueue.Enqueue(text);
                    if (!IsGivingDelayedPartialTextResponse)
                    {
                        _delayedPartialTextTokenSource = new CancellationTokenSource();
                        _delayedPartialTextTask = PostPartialTextWithDelayAsync(_delayedPartialTextTokenSource.Token);
                    }
                }
                else
                {
                    _messageBoard.PostPartialMessageEndAsAI(_chatUser, text);
                    _messageBoard.CompleteMessagePromiseIfPossible();
                }
            }
            //Character has been stopped by user, avoid finishing the executing the request before processing the entire response.
            else
            {
                // Any partials still queued are discarded, so the board shows only the final text
                // as the message end.
                if (IsGivingDelayedPartialTextResponse)
                {
                    _delayedPartialTextTokenSource.Cancel();
                    _delayedPartialTextQueue.Clear();
                }
                
                _messageBoard.PostPartialMessageEndAsAI(_chatUser, text);
            }
        }

        private void OnResponseActionProcessed(AICharacterAction action)
        {
            if (_characterComponent.State == AICharacterState.STOPPED)
            {
                return;
            }

            Debug.Log("[AIConversationBehaviour] " + _chatUser.userName + " received action: " + action.action + " on " + action.objectName);
            ResponseActionProcessed?.Invoke(action);
        }

        /// <summary>
        /// Polls once per main-thread resume until the late reaction ends, then posts the queued
        /// texts in order. The last item becomes the message end only if the queue is empty at that
        /// moment and the reply text is done. Example: with [a, b, final] queued and
        /// _responseTextProcessed true, a and b are posted as partials and final as the end.
        /// </summary>
        private async Task PostPartialTextWithDelayAsync(CancellationToken cancellationToken)
        {
            // Switch to main thread
            await Awaiters.UnityMainThread;

            while (IsGivingLateReaction)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // Switch to main thread
                await Awaiters.UnityMainThread;
            }

            bool wasLastPartialTextResponsePosted = false;
            // Each pass resumes on the main thread, so texts queued by handlers during the drain
            // are picked up in the same run.
            while (_delayedPartialTextQueue.Count > 0)
            {
                string partialText = _delayedPartialTextQueue.Dequeue();
                // The flag stops a second end from being posted if more text is queued after the
                // end was already written.
                if (_delayedPartialTextQueue.Count == 0 && _responseTextProcessed && !wasLastPartialTextResponsePosted)
                {
                    _messageBoard.PostPartialMessageEndAsAI(_chatUser, partialText);
                    wasLastPartialTextResponsePosted = true;
                }
                else
                {
                    _messageBoard.PostPartialMessageAsAI(_chatUser, partialText);
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Switch to main thread
                await Awaiters.UnityMainThread;
            }

            // Only for the ELEVEN_LABS processor type does the drain complete the board's message
            // promise.
            if (_responseTextProcessed && Processor.ProcessorType == ConversationProcessorType.ELEVEN_LABS)
            {
                _messageBoard.CompleteMessagePromiseIfPossible();
            }
        }
        #endregion

        #region Voice
        /// <summary>
        /// The first clip of a reply, when no stream loop is running, starts the loop. Later clips
        /// only join the queue.
        /// </summary>
        private void OnPartialResponseAudioProcessed(AudioClip clip)
        {
            if (_characterComponent.State == AICharacterState.STOPPED)
            {
                return;
            }

            _audioStreamQueue.Enqueue(clip);
            if (!IsProcessingIncomingAudio)
            {
                OnInitialPartialAudioResponseProcessed();
            }
        }

        /// <summary>
        /// Restores the eyes' default affinity. It also lets the stream loop exit once the queue is
        /// empty and the source is silent.
        /// </summary>
        private void OnResponseAudioProcessed()
        {
            if (_characterComponent.State == AICharacterState.STOPPED)
            {
                return;
            }

            _eyes.affinityPercentage = _defaultAffinityPercentage;
            _eyes.affinityTimerRange = _defaultAffinityTimerRange;
            _responseAudioProcessed = true;
        }

        /// <summary>
        /// Cancels a pending late-reaction timer, because audio has arrived, and applies the
        /// conversation affinity. The flag is set false after the task starts, which is in time
        /// because the loop reaches Task.Yield before it first reads the flag.
        /// </summary>
        private void OnInitialPartialAudioResponseProcessed()
        {
            if (_characterComponent.State == AICharacterState.STOPPED)
            {
                return;
            }

            if (IsSendingLateReaction)
            {
                // Cancel send late reaction task and request, since we already got our full audio
                _sendLateReactionTokenSource.Cancel();
                _lateReactionAwaitTime = _minLateReactionAwaitTime;
            }

            _eyes.affinityPercentage = _affinityPercentage;
            _eyes.affinityTimerRange = _affinityTimerRange;

            _audioStreamCancellationTokenSource = new CancellationTokenSource();
            _audioStreamTask = ProcessIncomingAudioStreamAsync(_audioStreamCancellationTokenSource.Token);
            _responseAudioProcessed = false;
        }

        /// <summary>
        /// Waits out any late reaction and sets Talk on. It then plays queued clips one at a time,
        /// yielding each frame, until the queue is empty, the source is idle and the reply's audio
        /// is complete. At that point it turns Talk off and completes the board's message promise.
        /// </summary>
        protected virtual async Task ProcessIncomingAudioStreamAsync(CancellationToken cancellationToken)
        {
            // Switch to main thread
            await Awaiters.UnityMainThread;

            while (IsGivingLateReaction)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // Switch to main thread
                await Awaiters.UnityMainThread;
            }

            _animator.SetBool(TalkAnimationId, true);

            while (!cancellationToken.IsCancellationRequested)
            {
                // Process all available clips
                while (!_audioSource.isPlaying && _audioStreamQueue.TryDequeue(out AudioClip currentAudioClip))
                {
                    _audioSource.PlayOneShot(currentAudioClip);
                }

                // Switch to main thread
                await Task.Yield();

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Stop task execution when audioSource is not playing and we have finished processing the message
                // Note: _responseAudioProcessed must be true when AIChatBehavior is getting out of scope, otherwise it will be stuck in this loop
                if (_audioStreamQueue.Count == 0 && !_audioSource.isPlaying && _responseAudioProcessed)
                {
                    _animator.SetBool(TalkAnimationId, false);
                    _messageBoard.CompleteMessagePromiseIfPossible();
                    break;
                }
                else
                {
                    // Switch to main thread
                    await Awaiters.UnityMainThread;
                }
            }
        }
        #endregion

        #region Late Reaction
        /// <summary>
        /// Does nothing if the character is stopped, the late clip is missing, or reply audio is
        /// already streaming. The text and audio run concurrently, and IsGivingLateReaction stays
        /// true until both finish, which holds back incoming partial text and audio.
        /// </summary>
        private void SendLateResponse()
        {
            if (_characterComponent.State == AICharacterState.STOPPED)
            {
                return;
            }

            if (!GetGenericResponse(GenericAIResponseType.LATE_REACTION).IsLoaded || IsProcessingIncomingAudio)
            {
                return;
            }

            _lateReactionTokenSource = new CancellationTokenSource();
            _lateReactionTask = Task.WhenAll(PostLateTextAsync(_lateReactionTokenSource.Token),
                PostGenericResponseAudioWithPostDelayAsync(GenericAIResponseType.LATE_REACTION, _lateReactionTokenSource.Token));
        }

        /// <summary>
        /// Waits _lateReactionAwaitTime seconds; cancellation of the delay is swallowed and just
        /// skips the reaction. The log reports the wait that was used, and only then does the wait
        /// grow for next time.
        /// </summary>
        private async Task SendLateResponseAfterAwaitAsync(CancellationToken cancellationToken)
        {
            // Note: We want to await on main thread to avoid problems when destroying AIConversationBehaviour,
            // when this parent task has been cancelled, and child task is still in await phase
            await Awaiters.UnityMainThread;
            
            try
            {
                await Task.Delay(Mathf.RoundToInt(_lateReactionAwaitTime * 1000), cancellationToken);
                await Awaiters.UnityMainThread;
            }
            catch (TaskCanceledException) 
            {
            }

            if (!cancellationToken.IsCancellationRequested)
            {
                SendLateResponse();
                Debug.Log($"Triggered late reaction response after {_lateReactionAwaitTime} seconds.");
                _lateReactionAwaitTime = Mathf.Min(_lateReactionAwaitTime + LATE_REACTION_AWAIT_TIME_INCREMENT, _maxLateReactionAwaitTime);
            }
        }

        /// <summary>
        /// Posts the generic late text, then opens a fresh pending message for the real reply, then
        /// holds for GENERIC_POST_RESPONSE_DELAY.
        /// </summary>
        private async Task PostLateTextAsync(CancellationToken cancellationToken)
        {
            // Switch to main thread
            await Awaiters.UnityMainThread;
            string text = GetGenericResponse(GenericAIResponseType.LATE_REACTION).Text;

            _messageBoard.PostMessageAsAI(_chatUser, text);
            _messageBoard.LoadMessage(_chatUser, null, true);

            // HACK: Using this extra delay in order to prevent from posting the generic late message,
            // and immediately starting to process the incoming partial text message, which makes the
            // message board wait for generic message to be completely processed before
            // processing the rest of the partial text messages
            try
            {
                await Task.Delay(Mathf.RoundToInt(GENERIC_POST_RESPONSE_DELAY * 1000), cancellationToken);
            }
            catch (TaskCanceledException)
            {
            }
        }
        #endregion

        #region Post Generic Response
        /// <summary>
        /// Plays the clip for the given type once, then yields each frame until the source stops
        /// playing or the token is cancelled.
        /// </summary>
        public virtual async Task PostGenericResponseAudioAsync(GenericAIResponseType type, CancellationToken cancellationToken)
        {
            // Switch to main thread
            await Awaiters.UnityMainThread;

            AudioClip lateResponse = GetGenericResponse(type).Clip;
            _audioSource.PlayOneShot(lateResponse);

            while (_audioSource.isPlaying)
            {
                // Switch to main thread
                await Task.Yield();

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The added delay extends the task past the clip, so a late reaction built from it stays
        /// active about two seconds after its audio ends.
        /// </summary>
        public async Task PostGenericResponseAudioWithPostDelayAsync(GenericAIResponseType type, CancellationToken cancellationToken)
        {
            await PostGenericResponseAudioAsync(type, cancellationToken);

            try
            {
                await Task.Delay(Mathf.RoundToInt(GENERIC_POST_RESPONSE_DELAY * 1000), cancellationToken);
            }
            catch (TaskCanceledException)
            {
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Creates the character's chat user from its content name and registers it on the shared
        /// board that all later posts go to.
        /// </summary>
        private void InitializeChat()
        {
            _chatUser = ChatUser.AI(_characterComponent.CharacterData.characterContent.name);

            AIChatSystem chatModule = EchoApp.GetSharedSystem<AIChatSystem>();
            _messageBoard = chatModule.MessageBoard;
            _messageBoard.AddUser(_chatUser);
        }

        /// <summary>
        /// Affinity is enabled before the defaults are read, and these defaults are what
        /// OnResponseAudioProcessed restores after each reply.
        /// </summary>
        private void InitializeEyes(GameObject skin)
        {
            _eyes = skin.GetComponent<Eyes>();
            _eyes.useAffinity = true;
            _defaultAffinityPercentage = _eyes.affinityPercentage;
            _defaultAffinityTimerRange = _eyes.affinityTimerRange;
        }

        /// <summary>
        /// Only the EXPLORE app type loads voice content. Invalid session data is logged and leaves
        /// no initialization task, so IsInitializing stays false.
        /// </summary>
        private void InitializeVoice()
        {
            // We don't support voice in other app types yet (i.e. AUTHOR)
            if (EchoApp.GetAppType() != EchoAppType.EXPLORE)
            {
                return;
            }

            AICharacterSessionData sessionData = _characterComponent.SessionData;
            if (!sessionData.IsValid())
            {
                Debug.LogError($"Cannot initialize voice. Session data for character {sessionData.characterName} is invalid. Data: {sessionData}");
                return;
            }

            _voiceInitializationCancellationTokenSource = new CancellationTokenSource();
            _voiceInitializationTask = InitializeVoiceAsync(sessionData, _voiceInitializationCancellationTokenSource.Token);
        }

        /// <summary>
        /// For a voice id not yet cached, it loads the voice and then the late, timeout and limit
        /// responses in that order, checking cancellation after each. Any exception inside the try,
        /// including the cancellation thrown here, is logged rather than rethrown.
        /// </summary>
        private async Task InitializeVoiceAsync(AICharacterSessionData sessionData, CancellationToken cancellationToken)
        {
            // Switch to main thread
            await Awaiters.UnityMainThread;

            try
            {
                string localeId = LocalizationSystem.IdentifierFromISO639(sessionData.language);
                if (!_genericResponses.ContainsKey(sessionData.voiceId))
                {
                    // Keep other voice tasks clear
                    Voice voice = await _aiSystem.LoadVoiceByIdAsync(sessionData.voiceId);

                    await LoadLateResponse(localeId, voice, cancellationToken);
                    if(cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    await LoadTimeoutResponse(localeId, voice, cancellationToken);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                    
                    await LoadInteractionLimitReachedResponse(localeId, voice, cancellationToken);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                    
                    Debug.Log($"Loaded generic response content (late,timeout,limit) for voice: {voice.Name} ({voice.Id}).");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to initialize voice for character {sessionData.characterName}. Exception: {ex}");
            }
        }

        /// <summary>
        /// Localizes the text, synthesizes it with the loaded voice and stores it under the voice
        /// id. The loaders return early on cancellation without storing anything, leaving the
        /// caller's check to throw.
        /// </summary>
        private async Task LoadLateResponse(string localeId, Voice voice, CancellationToken cancellationToken)
        {
            _lateResponseText.LocaleOverride = LocalizationSettings.AvailableLocales.GetLocale(localeId);
            string text = await _lateResponseText.GetLocalizedStringAsync().Task;
            if(cancellationToken.IsCancellationRequested)
            {
                return;
            }
            
            RemoteAIResponse content = new RemoteAIResponse(text);
            await content.LoadAsync(_aiSystem.ElevenLabsClient, voice);
            AddGenericResponse(voice.Id, GenericAIResponseType.LATE_REACTION, content);
            // A newly loaded late response starts the escalation from the minimum wait.
            _lateReactionAwaitTime = _minLateReactionAwaitTime;
        }

        private async Task LoadTimeoutResponse(string localeId, Voice voice, CancellationToken cancellationToken)
        {
            _timeoutResponseText.LocaleOverride = LocalizationSettings.AvailableLocales.GetLocale(localeId);

            string text = await _timeoutResponseText.GetLocalizedStringAsync().Task;
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            
            RemoteAIResponse content = new RemoteAIResponse(text);
            await content.LoadAsync(_aiSystem.ElevenLabsClient, voice);
            AddGenericResponse(voice.Id, GenericAIResponseType.TIMEOUT, content);
        }

        private async Task LoadInteractionLimitReachedResponse(string localeId, Voice voice, CancellationToken cancellationToken)
        {
            _interactionLimitReachedText.LocaleOverride = LocalizationSettings.AvailableLocales.GetLocale(localeId);

            string text = await _interactionLimitReachedText.GetLocalizedStringAsync().Task;
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            RemoteAIResponse content = new RemoteAIResponse(text);
            await content.LoadAsync(_aiSystem.ElevenLabsClient, voice);
            AddGenericResponse(voice.Id, GenericAIResponseType.INTERACTION_LIMIT_REACHED, content);
        }
        #endregion

        #region Util
        /// <summary>
        /// Looks up the current session's voice id and returns the first entry of the requested
        /// type. It returns RemoteAIResponse.Missing when the voice or type is absent, which is why
        /// callers check IsLoaded first.
        /// </summary>
        protected RemoteAIResponse GetGenericResponse(GenericAIResponseType type)
        {
            AICharacterSessionData sessionData = _characterComponent.SessionData;
            if (!_genericResponses.TryGetValue(sessionData.voiceId, out List<GenericAIResponse> response))
            {
                return RemoteAIResponse.Missing;
            }
            
            for (int i = 0; i < response.Count; i++)
            {
                if (response[i].type == type)
                {
                    return response[i].content;
                }
            }

            return RemoteAIResponse.Missing;
        }

        /// <summary>
        /// Creates the voice's list on first use and appends without replacing, so if a type is
        /// added twice, GetGenericResponse keeps returning the first.
        /// </summary>
        private void AddGenericResponse(string voiceId, GenericAIResponseType type, RemoteAIResponse content)
        {
            if (!_genericResponses.ContainsKey(voiceId))
            {
                _genericResponses.Add(voiceId, new List<GenericAIResponse>());
            }
            
            _genericResponses[voiceId].Add(new GenericAIResponse
            {
                type = type,
                content = content
            });
        }
        #endregion
    }
}
