/*
 * Runs the player's side of talking to AI characters. While the AI services are ready and a
 * scenario plays, each frame it finds characters within talking distance and picks the one nearest
 * the player's gaze, then opens the shared chat viewer and starts, switches or ends the
 * conversation. Within a conversation, the record input or the board's record button starts a
 * recognized or raw-audio speech exchange, and text typed into the board starts a text exchange.
 * Each exchange runs on a background task with a fresh linked cancellation source, hops to the
 * Unity main thread for scene work and cancels itself after a timeout; the exchange methods finish
 * through EndExchange, directly or through OnVoiceExchangeCanceled. The flags _inConversation,
 * _isRecording and _isWaitingForResponse decide which of these entries may start.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Utilities.Async;
using Utilities.Audio;
using Echo.AI;
using Echo.Networking;
using Echo.Shared.TaggedGameObjects;
using Echo.VoiceChat;
using UnityEngine.InputSystem;
using Photon.Pun;
using System;
using System.Collections.Generic;
using OpenAI.Assistants;

namespace Echo
{
    /// <summary>
    /// Component for arbitration the interaction of the player with an AI character.
    /// This represents the player-side component.
    /// </summary>
    public class PlayerConversationBehaviour : MonoBehaviour
    {
        [Header("Chat")]
        [SerializeField, Tooltip("The distance at which the AI character can talk to the player")]
        private float _talkingDistance = 6f;
        [SerializeField]
        private float _distanceCheckInterval = 1f / 30f;
        [SerializeField, Tooltip("The interval at which in VR the chat viewer will check to reposition itself.")]
        private float _chatRepositionCheckInterval = 1f / 30f;
        [SerializeField, Tooltip("The angle threshold between player and viewer at which the viewer will reposition itself.")]
        private float _repositionAngleThreshold = 25f;

        [Header("References")]
        [SerializeField]
        private AIChatMessageBoard _messageBoard;
        [SerializeField]
        private Transform _eyesTransform;
        [SerializeField, Tooltip("The transform from which the distance check is done.")]
        private Transform _checkTransform;

        [Header("Conversation")]
        [SerializeField]
        private InputAction _recordAction;

        /// <summary>
        /// Seconds gathered since the last range check; reset to zero each time the check runs.
        /// </summary>
        private float _currentDistanceCheckTime = 0f;
        private float _currentChatRepositionCheckTime = 0f;
        /// <summary>
        /// SetupConversationWithAI sets it together with _inConversation, and both end methods
        /// clear it together with that flag. The async exchanges still check it for null because
        /// the player can walk away while an exchange is running.
        /// </summary>
        private AICharacterComponent _aiConversingWith;
        private AISystem _aiSystem;
        private AIChatSystem _aiChat;
        private VoiceChatSystem _voiceChat;
        private AnalyticsSystem _analytics;
        private string _currentRecordingDevice;

        /// <summary>
        /// Set only by ExchangeTextAsync and cleared by EndExchange. While it is true, neither the
        /// key nor the record button starts a recording, and StopConversationWithIfNecessary
        /// cancels the running exchange.
        /// </summary>
        private bool _isWaitingForResponse = false;
        private bool _inConversation = false;
        /// <summary>
        /// Set inside the background start task rather than by the input handler, and cleared when
        /// the recording stops or the conversation ends. It also tells both end methods whether to
        /// cancel and stop recognition.
        /// </summary>
        private bool _isRecording = false;

        /// <summary>
        /// Largest value of GetLookAtAngle from the eyes to a character's head for which that
        /// character still counts as in sight.
        /// </summary>
        private const float LOOK_AWAY_MARGIN = 65f;
        /// <summary>
        /// Offset in world units along the character head's right axis, where the VR chat viewer is
        /// placed.
        /// </summary>
        private const float HORIZONTAL_CHAT_OFFSET = 0.75f;
        /// <summary>
        /// Seconds after an exchange's run starts. Past this limit the exchange is cancelled,
        /// unless the character is still processing incoming conversation data.
        /// </summary>
        private const float TIMEOUT_TIME = 11;
        /// <summary>
        /// Replaced for each exchange. Cancelling it stops the recording, the exchange runner and
        /// the wait loops, and sends the flow into OnVoiceExchangeCanceled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private PlayerSpeechRecognizer _speechRecognizer;
        private string _recognizedResult;

        /// <summary>
        /// Created in Start from the AI system. It builds the runner for each exchange and carries
        /// that exchange's cancellation token and conversation type, which EndExchange reads back.
        /// </summary>
        public ConversationProcessor Processor { get; private set; }
        public Transform EyesTransform => _eyesTransform;
        public bool IsInputtingText => _messageBoard.HasFocusInUI;

        /// <summary>
        /// Both the OpenAI and the ElevenLabs side must report ready before Update does anything.
        /// </summary>
        private bool InitializedAISystem => _aiSystem.InitializedOpenAI && _aiSystem.InitializedElevenLabs;
        /// <summary>
        /// The speech and text exchanges wait while this is true before they re-enable input.
        /// </summary>
        private bool IsConversingWithBusyAI => _aiConversingWith != null && _aiConversingWith.IsBusy;

        private void OnEnable() => _recordAction.Enable();
        private void OnDisable() => _recordAction.Disable();

        private void Awake()
        {
            // Null when there is no PlayerSpeechRecognizer on this GameObject, and that null
            // selects the raw-recording path throughout.
            _speechRecognizer = GetComponent<PlayerSpeechRecognizer>();
        }

        private void Start()
        {
            _aiSystem       = EchoApp.GetSharedSystem<AISystem>();
            _aiChat         = EchoApp.GetSharedSystem<AIChatSystem>();
            _voiceChat      = EchoApp.GetSharedSystem<VoiceChatSystem>();
            _analytics      = EchoApp.GetSharedSystem<AnalyticsSystem>();

            _messageBoard.StartedPressingRecordingButton += OnRecordingStart;
            _messageBoard.StoppedPressingRecordingButton += OnRecordingStop;


            // Processor must exist before any exchange starts, because every exchange writes its
            // token and type into it.
            Processor = new ConversationProcessor(_aiSystem);
            Processor.QuestionTextProcessed += OnQuestionTextProcessed;

            // The text input handler is not added here. OnExploreStateChanged adds it only while a
            // scenario plays, so text typed outside a scenario starts no exchange.
            EchoExplore.ExploreStateChanged += OnExploreStateChanged;
            EchoExplore.multiplayer.LeftRoom += OnLeftRoom;
        }

        private void Update()
        {
            // The three checks run in this order, so a conversation that the range check sets up
            // can take a record press on the same frame.
            if (!InitializedAISystem || !_aiChat.CanDoConversation || !EchoApp.GetIsPlayingScenario())
                return;

            CheckDistanceToCharacters();
            CheckForVerbalConversationStart();
            CheckChatViewerNextToCharacter();
        }

        private void OnLeftRoom()
        {
            // Leaving the room ends the conversation without stopping the character's behaviour,
            // unlike a stopped scenario.
            EndCurrentConversation();

            CloseViewerIfNecessary();
        }

        private void OnExploreStateChanged(ExploreState newState)
        {
            switch (newState)
            {
                case ExploreState.PLAYING_SCENARIO:
                    // Added on each entry into this state and removed by OnScenarioStopped, which
                    // keeps the handler paired with a playing scenario.
                    _messageBoard.TextAddedFromUserInput += OnTextAddedFromUserInput;
                    break;
                case ExploreState.UNLOADING_SCENARIO:
                    // Cleanup is skipped when the scenario's own state is already STOPPED.
                    if (EchoExplore.scenarioPlaying.CurrentState != Scenario.ScenarioState.STOPPED)
                        OnScenarioStopped();
                    break;
                case ExploreState.STOPPED_SCENARIO:
                    OnScenarioStopped();
                    break;
            }
        }

        private void OnScenarioStopped()
        {
            // Unlike EndCurrentConversation, the path below also cancels a pending text exchange
            // and stops the character's behaviour.
            _messageBoard.TextAddedFromUserInput -= OnTextAddedFromUserInput;
            CloseViewerIfNecessary();
            StopConversationWithIfNecessary();
        }

        private void CheckDistanceToCharacters()
        {
            _currentDistanceCheckTime += Time.deltaTime;
            // With 10 ms frames and the 1/30 s default, the sum goes 0.01, 0.02, 0.03 and reaches
            // 0.04 on the fourth frame, which runs the check and resets the sum.
            if (_currentDistanceCheckTime < _distanceCheckInterval)
                return;

            OnDistanceCheckToCharacters();
            _currentDistanceCheckTime = 0f;
        }

        private void CheckForVerbalConversationStart()
        {
            // Keys are ignored outside a conversation and while the board's text field has focus,
            // so typing the record key into the field does not start a recording.
            if (!_inConversation || IsInputtingText)
                return;

            if (_recordAction.WasPressedThisFrame() && !_isRecording && !_isWaitingForResponse)
            {
                OnRecordingStart();
                // The return stops the same frame from also handling a release, because
                // _isRecording is set later by the background task.
                return;
            }
            
            if (_recordAction.WasReleasedThisFrame() && _isRecording)
            {
                OnRecordingStop();
            }
        }

        // The record button takes the same guards as the key.
        private void OnRecordingStart()
        {
            if (_inConversation && !_isRecording && !_isWaitingForResponse)
                StartVerbalConversation();
        }
        
        private void OnRecordingStop()
        {
            // At the daily limit nothing is stopped here. StartVerbalConversation also returns
            // before recording in that case, so no recording is running.
            if (!_isRecording || EchoApp.GetHasReachedDailyAIInteractionLimit()) 
                return;

            // Runs off the main thread; ExchangeSpeechAsync hops back to the main thread itself
            // before touching Unity objects. The interaction was already counted when recording
            // started. Without a speech recognizer the raw recording ends and is exchanged as it is.
            if (_speechRecognizer == null)
                RecordingManager.EndRecording();
            else
                Task.Run(ExchangeSpeechAsync);
        }

        private void OnDistanceCheckToCharacters()
        {
            // Range filters first, then sight picks among the characters in range. An empty result
            // at either stage ends the conversation and closes the viewer.
            AICharacterComponent[] charactersInRange = GetAICharactersInRange();

            if (charactersInRange.Length == 0)
            {
                OnCharactersOutOfRangeOrSight();
                return;
            }

            AICharacterComponent characterInSight = GetAICharacterInSight(charactersInRange);

            if (characterInSight == null)
            {
                OnCharactersOutOfRangeOrSight();
                return;
            }

            OnCharacterInSight(characterInSight);
        }

        private void OnCharactersOutOfRangeOrSight()
        {
            EndCurrentConversation();
            CloseViewerIfNecessary();
        }

        private void EndCurrentConversation()
        {
            if (!_inConversation)
                return;

            if (_isRecording)
            {
                if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
                    _cancellationTokenSource.Cancel();

                // Without a recognizer the cancelled token ends the raw recording.
                if (_speechRecognizer != null)
                    _ = Task.Run(_speechRecognizer.StopRecognitionAsync);
            }

            // Both flags are cleared whichever recording path was in use; the cancelled token then
            // drives the running exchange into its cancel path.
            _isRecording = false;
            _inConversation = false;

            // The character's conversation is ended only while a scenario plays, but local state
            // is cleared in every case.
            if (EchoApp.GetIsPlayingScenario())
                _aiConversingWith.EndConversation();

            _aiConversingWith = null;
        }

        private void StopConversationWithIfNecessary()
        {
            if (!_inConversation)
                return;

            if (_isRecording && _speechRecognizer != null)
            {
                _ = Task.Run(_speechRecognizer.StopRecognitionAsync);
            }

            if (_isRecording || _isWaitingForResponse)
            {
                // This assumes a source exists whenever recording or waiting is set. That holds
                // because StartVerbalConversation and OnTextAddedFromUserInput create the source
                // before starting the tasks that set these flags.
                if (!_cancellationTokenSource.IsCancellationRequested)
                    _cancellationTokenSource.Cancel();
            }

            _isRecording = false;
            _inConversation = false;

            _aiConversingWith.EndConversation();
            // Unlike EndCurrentConversation, this also stops the character's behaviour.
            _aiConversingWith.StopBehaviour();
            _aiConversingWith = null;
        }

        private void CloseViewerIfNecessary()
        {
            AIChatViewer viewer = _aiChat.ChatViewer;
            if (!viewer.IsOpened)
                return;

            viewer.Close();
        }

        private void OnCharacterInSight(AICharacterComponent characterInSight)
        {
            // A character that is initializing or changing owner is skipped for this check only;
            // the next interval tries again.
            if (characterInSight.IsInitializing || characterInSight.IsChangingOwner)
                return;

            AIChatViewer viewer = _aiChat.ChatViewer;
            if (!viewer.IsOpened)
            {
                // In VR the viewer is moved before it opens, so it appears beside this character.
                if (EchoExplore.CurrentExploreMode == ExploreMode.VR)
                    PlaceChatViewerNextToCharacter(viewer, characterInSight);

                viewer.Open();
            }

            if (_inConversation)
            {
                // Looking at the current partner again changes nothing. Looking at another
                // character ends the old character's conversation and falls through to set up the
                // new one.
                if (characterInSight == _aiConversingWith)
                    return;

                _aiConversingWith.EndConversation();
            }

            if (EchoExplore.CurrentExploreMode == ExploreMode.VR)
                PlaceChatViewerNextToCharacter(viewer, characterInSight);

            SetupConversationWithAI(characterInSight);
        }

        private void CheckChatViewerNextToCharacter()
        {
            if (EchoExplore.CurrentExploreMode != ExploreMode.VR)
                return;

            _currentChatRepositionCheckTime += Time.deltaTime;
            if (_currentChatRepositionCheckTime < _chatRepositionCheckInterval)
                return;

            OnChatViewerRepositionCheck();
            _currentChatRepositionCheckTime = 0f;
        }

        private void OnChatViewerRepositionCheck()
        {
            if (!_inConversation)
                return;

            AIChatViewer viewer = _aiChat.ChatViewer;
            Vector3 viewerForward = viewer.transform.forward;
            Vector3 directionToPlayer = _eyesTransform.position - viewer.transform.position;

            // A viewer whose forward points straight at the eyes gives 0°, while one turned
            // sideways gives 90°, beyond the 25° default.
            if (Vector3.Angle(viewerForward, directionToPlayer) > _repositionAngleThreshold)
            {
                RotateChatViewerToPlayer(viewer);
            }
        }

        private void RotateChatViewerToPlayer(AIChatViewer viewer)
        {
            Vector3 directionToPlayer = _eyesTransform.position - viewer.transform.position;
            Vector3 forward = -directionToPlayer.normalized;

            viewer.transform.forward = forward;
            // LookRotation toward the player, turned 180° about world up, flips only the
            // horizontal part of that direction. The viewer's forward therefore points away from
            // the player horizontally and keeps the vertical tilt. This assignment replaces the
            // forward set on the line before.
            viewer.transform.rotation = Quaternion.AngleAxis(180, Vector3.up) * Quaternion.LookRotation(directionToPlayer, Vector3.up);
        }

        private void PlaceChatViewerNextToCharacter(AIChatViewer viewer, AICharacterComponent character)
        {
            Transform headTransform = character.HeadTransform;
            Vector3 position = headTransform.position;
            Vector3 right = headTransform.right;

            // For a head at (0, 1.7, 0) with right (1, 0, 0), the viewer goes to (0.75, 1.7, 0),
            // beside the head at head height.
            viewer.transform.position = position + right * HORIZONTAL_CHAT_OFFSET;
        }

        public void SetupConversationWithAI(AICharacterComponent component)
        {
            // Does not end a previous partner's conversation; OnCharacterInSight does that before
            // calling this method.
            _aiConversingWith = component;
            _aiConversingWith.StartConversation(this);

            _inConversation = true;
        }

        /// <summary>
        /// Raised by Processor, and also called directly by ExchangeSpeechAsync with the recognized
        /// text. It posts the text as the player's message and shows the busy hint.
        /// </summary>
        private void OnQuestionTextProcessed(string text)
        {
            ChatUser user = EchoExplore.aiChat.PlayerChatUser;
            _messageBoard.PostMessageAsPlayer(user, text);
            _messageBoard.SetInputHint(AIChatInputHint.BUSY_CHARACTER);
        }

        private void OnTextAddedFromUserInput(string text)
        {
            // Ignored outside a scenario and while the character's ownership is moving.
            if (!EchoApp.GetIsPlayingScenario() || _aiConversingWith.IsChangingOwner)
                return;

            // Only the owner talks to the character. A non-owner takes over when that is allowed;
            // otherwise the input is refused with the busy hint.
            if (!_aiConversingWith.IsOwnedByMe())
            {
                if (_aiConversingWith.CanTakeOverConversation())
                {
                    _aiConversingWith.TakeOverConversation();
                }
                else
                {
                    _messageBoard.SetInputHint(AIChatInputHint.BUSY_CHARACTER);
                    Debug.LogWarning("Failed to take over the conversation. We need to give feedback to the player.");
                    return;
                }
            }

            Debug.Log("[PlayerConversation behaviour]" +
                      " Starting textual exchange.");

            ChatUser user = _aiChat.PlayerChatUser;
            _messageBoard.PostMessageAsPlayer(user, text);
            _messageBoard.EnableUserInput(false);

            // The message is posted and input disabled before the limit check, so at the limit the
            // text shows but no reply is requested.
            if (EchoApp.GetHasReachedDailyAIInteractionLimit()) 
                return;

            // One interaction is counted per exchange.
            IncrementAICharacterInteraction();

            if (EchoApp.ShouldSynchronizeClients())
                PUNSession.SetBoolValue(PhotonNetwork.LocalPlayer, "IsConversingWithAI", true);
            
            _messageBoard.SetInputHint(AIChatInputHint.BUSY_CHARACTER);

            // A new source is created for each exchange and linked to the destroy token, so
            // destroying this component cancels a running exchange. Processor receives the same
            // token so that both sides observe the same cancellation. The previous source is
            // disposed, so its registration on the destroy token is released.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            Processor.CancellationToken = _cancellationTokenSource.Token;
            // Session data is read here on the main thread and passed into the task.
            AICharacterSessionData sessionData = _aiConversingWith.SessionData;

            _ = Task.Run(() => ExchangeTextAsync(text, sessionData));
        }

        private void StartVerbalConversation()
        {
            // Ownership and takeover follow the same rules as the text path.
            if (_aiConversingWith.IsChangingOwner) return;

            if (!_aiConversingWith.IsOwnedByMe())
            {
                if (_aiConversingWith.CanTakeOverConversation())
                {
                    _aiConversingWith.TakeOverConversation();
                }
                else
                {
                    _messageBoard.SetInputHint(AIChatInputHint.BUSY_CHARACTER);
                    Debug.LogWarning("Failed to take over the conversation. We need to give feedback to the player.");
                    return;
                }
            }

            // Unlike the text path, the limit is checked before anything is shown, and the
            // character reacts to it.
            if (EchoApp.GetHasReachedDailyAIInteractionLimit())
            {
                _aiConversingWith.ConversationBehaviour.OnInteractionLimitReached();
                return;
            }

            IncrementAICharacterInteraction();

            // The interaction is already counted when this returns for lack of a microphone.
            if (GetMicrophoneDevices().Length == 0)
            {
                Debug.Log("Cannot exchange speech, no audio devices found.");
                return;
            }

            Debug.Log("[PlayerConversation behaviour]" +
                      " Starting verbal exchange.");

            _currentRecordingDevice = _voiceChat.GetSelectedDeviceName();

            if (EchoApp.ShouldSynchronizeClients())
                PUNSession.SetBoolValue(PhotonNetwork.LocalPlayer, "IsConversingWithAI", true);

            ChatUser user = _aiChat.PlayerChatUser;
            _messageBoard.LoadMessageAsPlayer(user);
            _messageBoard.EnableUserInput(false);
            // OnVoiceExchangeCanceled undoes this load through CancelMessageLoad.
            _messageBoard.SetInputHint(AIChatInputHint.RECORDING);

            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            Processor.CancellationToken = _cancellationTokenSource.Token;

            // With a recognizer, this task only starts recognition, and OnRecordingStop later runs
            // the exchange. Without one, a single task records, then exchanges the clip.
            Task.Run(_speechRecognizer != null ? RecognizeSpeechAsync : RecordAndExchangeSpeechAsync);
        }

        private async Task RecognizeSpeechAsync()
        {
            // The flag is set on the worker before the hop to the main thread. The language is
            // then read from the character and recognition starts there.
            _isRecording = true;
            await Awaiters.UnityMainThread;

            string bcp47Language = LocalizationSystem.IdentifierFromBCP47(_aiConversingWith.SessionData.language);
            _speechRecognizer.SetLanguage(bcp47Language);

            await _speechRecognizer.StartRecognitionAsync();
        }

        private async Task ExchangeSpeechAsync()
        {
            try
            {
                // Cleared first, so the guard in OnRecordingStop refuses a second stop while this
                // one runs.
                _isRecording = false;
                await _speechRecognizer.StopRecognitionAsync();
                string recognizedResult = _speechRecognizer.GetResult();

                // A result with no letter, such as empty or punctuation-only text, is handled as a
                // cancelled exchange, and that path can request the timeout response.
                if (!IsValidMessageForExchange(recognizedResult))
                {
                    await OnVoiceExchangeCanceled();
                    return;
                }

                await Awaiters.UnityMainThread;

                OnQuestionTextProcessed(recognizedResult);
                AssistantResponse assistant = _aiConversingWith.AssistantData;
                AICharacterSessionData sessionData = _aiConversingWith.SessionData;
                UserInOrganization localUser = EchoExplore.CurrentUser;
                Processor.ProcessType = ConversationType.SPEECH;

                VoiceExchangeRunner speechExchanger = Processor.GetVoiceExchanger(localUser, assistant, sessionData);

                // Time.time is read on the main thread. With the 11 s limit, a run still going at
                // 11.5 s is cancelled unless the character is mid-reply, and the await below then
                // takes the cancel path.
                float lastTime = Time.time;

                // A null runner gives a completed task, so the flow goes straight to the busy wait
                // and ends the exchange.
                Task runTask = speechExchanger?.RunAsync(recognizedResult, _cancellationTokenSource.Token) ?? Task.CompletedTask;
                while (!runTask.IsCompleted)
                {
                    await Task.Yield();

                    float timeAfter = Time.time - lastTime;

                    if (timeAfter > TIMEOUT_TIME && (_aiConversingWith == null || !_aiConversingWith.ConversationBehaviour.IsProcessingIncomingConversationData))
                        _cancellationTokenSource.Cancel();
                }

                // A cancelled or failed run takes the catch below.
                await runTask;

                await Awaiters.UnityMainThread;

                // Input is re-enabled only after the character's reply finishes; a cancel during
                // this wait throws into the cancel path.
                while(IsConversingWithBusyAI)
                {
                    await Task.Yield();

                    if (_cancellationTokenSource.IsCancellationRequested)
                        throw new OperationCanceledException();
                }

                await EndExchange();
            }
            catch (OperationCanceledException)
            {
                await OnVoiceExchangeCanceled();
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception occurred during voice exchange: {ex.Message}.");
                await OnVoiceExchangeCanceled();
            }
        }

        private async Task ExchangeTextAsync(string text, AICharacterSessionData sessionData)
        {
            await Awaiters.UnityMainThread;
            // Set on the main thread, so the record input is blocked for the whole text exchange.
            _isWaitingForResponse = true;

            AssistantResponse assistant = _aiConversingWith.AssistantData;
            UserInOrganization localUser = EchoExplore.CurrentUser;
            Processor.ProcessType = ConversationType.TEXT;
            VoiceExchangeRunner textExchanger = Processor.GetVoiceExchanger(localUser, assistant, sessionData);

            try
            {
                float lastTime = Time.time;

                Task task = textExchanger?.RunAsync(text, _cancellationTokenSource.Token) ?? Task.CompletedTask;
                while (!task.IsCompleted)
                {
                    await Task.Yield();

                    float timeAfter = Time.time - lastTime;
                    if (timeAfter > TIMEOUT_TIME && (_aiConversingWith == null || !_aiConversingWith.ConversationBehaviour.IsProcessingIncomingConversationData))
                        _cancellationTokenSource.Cancel();
                }

                // A cancelled or failed run takes the catch below.
                await task;

                await Awaiters.UnityMainThread;

                while (IsConversingWithBusyAI)
                {
                    await Task.Yield();

                    if (_cancellationTokenSource.IsCancellationRequested)
                        throw new OperationCanceledException();
                }

                await EndExchange();
            }
            catch (OperationCanceledException)
            {
                await OnVoiceExchangeCanceled();
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception occurred during text exchange: {ex.Message}.");
                await OnVoiceExchangeCanceled();
            }
        }

        private async Task RecordAndExchangeSpeechAsync()
        {
            try
            {
                _isRecording = true;
                await Awaiters.UnityMainThread;
                SetCurrentRecordingDevice();

                // Records at 44100 Hz with PCM encoding. OnRecordingStop ends the recording
                // through EndRecording; otherwise the token cancels it.
                Tuple<string, AudioClip> tuple = await RecordingManager.StartRecordingAsync<PCMEncoder>(null, null, 44100, _cancellationTokenSource.Token);
                AudioClip audio = tuple.Item2;
                _isRecording = false;

                // A missing clip or a cancelled token is handled as a cancelled exchange before
                // any runner is built.
                if (audio == null || _cancellationTokenSource.IsCancellationRequested)
                {
                    await OnVoiceExchangeCanceled();
                    return;
                }

                AssistantResponse assistant = _aiConversingWith.AssistantData;
                AICharacterSessionData sessionData = _aiConversingWith.SessionData;
                UserInOrganization localUser = EchoExplore.CurrentUser;
                Processor.ProcessType = ConversationType.SPEECH;
                VoiceExchangeRunner speechExchanger = Processor.GetVoiceExchanger(localUser, assistant, audio, sessionData);

                float lastTime = Time.time;

                Task runTask = speechExchanger?.RunSpeechToSpeechAsync(_cancellationTokenSource.Token) ?? Task.CompletedTask;
                while (!runTask.IsCompleted)
                {
                    await Task.Yield();

                    float timeAfter = Time.time - lastTime;

                    if (timeAfter > TIMEOUT_TIME && (_aiConversingWith == null || !_aiConversingWith.ConversationBehaviour.IsProcessingIncomingConversationData))
                        _cancellationTokenSource.Cancel();
                }

                // A cancelled or failed run takes the catch below.
                await runTask;

                await Awaiters.UnityMainThread;

                // This exchange waits on the character's incoming data rather than on IsBusy,
                // unlike the other two.
                while (_aiConversingWith != null && _aiConversingWith.ConversationBehaviour.IsProcessingIncomingConversationData)
                {
                    await Task.Yield();

                    if (_cancellationTokenSource.IsCancellationRequested)
                        throw new OperationCanceledException();
                }

                await EndExchange();
            }
            catch (OperationCanceledException)
            {
                await OnVoiceExchangeCanceled();
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception occurred during voice exchange: {ex.Message}.");
                await OnVoiceExchangeCanceled();
            }
        }

        private async Task EndExchange()
        {
            // Every exchange and the cancel path finish here. Focus returns to the text field only
            // after a text exchange, and the waiting flag is cleared last.
            await Awaiters.UnityMainThread;

            if (EchoApp.ShouldSynchronizeClients())
                PUNSession.SetBoolValue(PhotonNetwork.LocalPlayer, "IsConversingWithAI", false);

            _messageBoard.EnableUserInput(true);
            _messageBoard.SetInputHint(AIChatInputHint.USAGE);

            if (Processor.ProcessType == ConversationType.TEXT)
                _messageBoard.FocusUserInput();

            Debug.Log("[PlayerConversation behaviour]" +
                      " Ending exchange.");

            _isWaitingForResponse = false;
        }

        private async Task OnVoiceExchangeCanceled()
        {
            await Awaiters.UnityMainThread;

            Debug.Log("Cancelling voice exchange.");
            // A conversation ended meanwhile has already cleared the board's AI user.
            if (_aiConversingWith != null)
                _messageBoard.CancelMessageLoad();

            // Cancelling here makes every other loop that watches the same token stop as well.
            if (!_cancellationTokenSource.IsCancellationRequested)
                _cancellationTokenSource.Cancel();

            try
            {
                // If the character is still producing a reply, waits for it instead of sending the
                // timeout response on top of it; the last argument of WaitUntil bounds the wait. A
                // conversation ended meanwhile (the player walked away) gets no timeout response.
                if (_aiConversingWith != null && _aiConversingWith.ConversationBehaviour.IsProcessingIncomingConversationData)
                {
                    Debug.Log("Character was busy, waiting for it to finish...");
                    await Awaiters.WaitUntil(_aiConversingWith.ConversationBehaviour, cbh => !cbh.IsProcessingIncomingConversationData, 10);
                }
                else if (_aiConversingWith != null)
                {
                    Debug.Log("Character not busy, sending timeout response...");
                    await _aiConversingWith.RequestGenericResponseAsync(GenericAIResponseType.TIMEOUT);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception occurred during voice exchange cancellation: {ex.Message}.");
            }

            await EndExchange();
        }

        private AICharacterComponent GetAICharacterInSight(AICharacterComponent[] components)
        {
            AICharacterComponent closest = null;
            // Angles of 30°, 70° and 10° keep the 10° character; 70° lies beyond the 65° margin.
            // On a tie the earlier character stays, because only a strictly smaller angle replaces
            // it.
            float closestAngle = float.MaxValue;
            
            foreach (AICharacterComponent comp in components)
            {
                float lookAtAngle = _eyesTransform.GetLookAtAngle(comp.HeadTransform);
                if (lookAtAngle > LOOK_AWAY_MARGIN)
                    continue;

                if (lookAtAngle >= closestAngle)
                    continue;

                closestAngle = lookAtAngle;
                closest = comp;
            }

            return closest;
        }

        private AICharacterComponent[] GetAICharactersInRange()
        {
            // Searches every child, at any depth, of the object tagged AI.
            AICharacterComponent[] components = Shared.TaggedGameObjects.AI.GetComponentsInChildren<AICharacterComponent>();
            if (components.Length == 0)
                return components;

            List<AICharacterComponent> inRangeList = new();
            // Squared lengths avoid a square root per character. A character 5 units away gives
            // 25, within 36, and is kept; one 7 away gives 49 and is dropped.
            float distanceSqrd = _talkingDistance * _talkingDistance;

            foreach (AICharacterComponent component in components)
            {
                float sqrMagnitude = (component.transform.position - _checkTransform.position).sqrMagnitude;
                if (sqrMagnitude > distanceSqrd)
                    continue;

                inRangeList.Add(component);
            }

            return inRangeList.ToArray();
        }

        private string[] GetMicrophoneDevices() => global::Utilities.Audio.Microphone.devices;

        private void SetCurrentRecordingDevice()
        {
            // Uses the player's saved device choice. Without a saved value, the recording
            // manager's current default stays.
            if (!PlayerPrefUtility.TryGetString("SelectedAudioDevice", out string audioDevice))
                return;

            RecordingManager.DefaultRecordingDevice = audioDevice;
        }

        private void IncrementAICharacterInteraction()
        {
            string scenarioId = EchoApp.GetCurrentSessionId();
            // Individual sessions count in analytics under the session id, and team sessions add
            // one to a networked player property. Other session types are not counted.
            switch (EchoExplore.SessionType)
            {
                case ExploreSessionType.INDIVIDUAL:
                    _analytics.IncrementAICharacterInteraction(scenarioId);
                    break;
                case ExploreSessionType.TEAM:
                    PUNSession.IncrementIntValue(PhotonNetwork.LocalPlayer, "AIInteractionAmount", 1);
                    break;
            }
        }

        private bool IsValidMessageForExchange(string message)
        {
            // Returns true only for a non-empty message containing at least one letter. For
            // example, "..." and "123" fail, while "ok?" passes.
            if (string.IsNullOrEmpty(message))
                return false;

            bool foundLetter = false;
            for (int i = 0; i < message.Length; i++)
            {
                if (!char.IsLetter(message[i]))
                    continue;

                foundLetter = true;
                break;
            }

            if (!foundLetter)
                return false;

            return true;
        }
    }
}
