/*
 * Runs a test conversation with a temporary AI assistant from a scene object. After waiting one
 * frame in Start, it takes the AI system, chat viewer and multiplayer system and subscribes to
 * their events. StartConversation runs a coroutine that initializes OpenAI if needed, creates an
 * assistant and a thread, registers both chat users and stores the ids as session data. Text typed
 * after that runs a text exchange, and its streamed text and actions go to the message board.
 * Loading a scenario deletes the assistant and thread, and leaving the room or reloading the lobby
 * rebuilds them while the conversation flag is still set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Api;
using ElevenLabs;
using OpenAI;
using OpenAI.Assistants;
using OpenAI.Models;
using OpenAI.Threads;
using UnityEngine;

namespace Echo.AI
{
    [DisallowMultipleComponent]
    public class DebugAICharacter : MonoBehaviour
    {
        [Header("Chat Settings")]
        [SerializeField] private string _aiChatKey;
        
        [Header("Character Settings")]
        [SerializeField] protected ChatUser _debugAiUser = ChatUser.AI("Debuggy");
        [SerializeField] protected ChatUser _debugPlayerUser = ChatUser.Player("Explorer");
        
        [Header("References")]
        [SerializeField] protected AIChatMessageBoard _messageBoard;
        
        protected AssistantResponse _debugAssistant;
        private ThreadResponse _debugThread;
        
        /// <summary>
        /// PlayerPrefs key under which the id of each created assistant is added.
        /// </summary>
        public const string DEBUG_ASSISTANT_IDS_KEY = "debugAssistantIds";
        
        /// <summary>
        /// Joined with single spaces into one instruction string when the assistant is created.
        /// </summary>
        private static readonly string[] DEBUG_INSTRUCTIONS =
        {
            "Act as a person.",
            "Your name is Debuggy.",
            "You are working for GalviZo to test whether chatting with AI works properly.",
            "Don't break character." +
            "Don't ever mention that you are an AI model.",
            "You will limit the response to a maximum of 250 token.",
            "You can perform actions and can indicate that in JSON format at the end of every response, putting " +
            "the sign | in front and at the end of the JSON.",
            "The JSON object looks as follows: {\\\"action\\\": \\\"action_name\\\"," +
            " \\\"objectName\\\": \\\"object_name\\\"}.",
            "You can perform 1 action per response.",
            "You only perform actions when it is relevant in the response.",
            "Actions you can perform: point, highlight.",
            "The only objects you can perform actions on are: Echo Logo (highlight), Lobby Floor (point).",
            "You are part of a scenario.",
            "The name of this scenario is Debug Scenario.",
            "The description is: This scenario is made to test whether chatting with AI works properly.",
            "This scenario contains interactive elements: Echo Logo.",
            "You have knowledge about interactive elements in the scenario.",
            "A list of the interactive elements with their description is: Echo Logo: " +
            "A shine logo made by an employee named Sam to display something in the lobby scene, " +
            "Lobby Floor: The floor of the lobby scene."
        };

        private struct ConversationData
        {
            public string organization;
            public string scenarioTitle;
            public AICharacterData characterData;
        }
        
        /// <summary>
        /// Fixed data used by every setup; the empty characterIdentifier goes directly into the
        /// assistant name.
        /// </summary>
        private static readonly ConversationData DebugConversationData = new()
        {
            organization = "galvizoDebug", 
            scenarioTitle = "debugscenario",
            characterData = new AICharacterData
            {
                characterIdentifier = string.Empty, 
                characterContent = new AICharacterContent
                {
                    name = "Debuggy", 
                    type = AICharacterType.Female_Casual_0185, 
                    knowledgeType = InteractableKnowledgeType.SCENARIO,
                    backstory = string.Empty, 
                    personality = AICharacterPersonality.Default,
                    voiceIdentifier = "eQIVHCAcQuAFeJps0K5l",
                    language = "nl"
                }
            }
        };
        
        // Conversation control
        protected ConversationProcessor _exchangeProcessor;
        private ExploreMultiplayerSystem _multiplayer;
        private AIChatViewer _chatViewer;
        protected AudioSource _audioSource;
        protected AISystem _aiSystem;
        /// <summary>
        /// Serialized but hidden, so it stays with the component without showing in the inspector;
        /// reset to default when a scenario starts loading.
        /// </summary>
        [SerializeField, HideInInspector] protected AICharacterSessionData _selectedSessionData;
        
        /// <summary>
        /// Set as soon as StartConversation runs, before setup finishes, and cleared only by
        /// OnStartFailed.
        /// </summary>
        public bool IsInConversation { get; private set; }
        /// <summary>
        /// True from StartConversation until setup either raises StartedConversation or fails.
        /// </summary>
        public bool StartingConversation { get; private set; }

        public event Action StartedConversation;

        private IEnumerator Start()
        {
            // Wait 1 frame before getting the AI system and to ensure initialization.
            yield return null;
            _aiSystem = EchoExplore.ai;
            
            _exchangeProcessor = new ConversationProcessor(_aiSystem);
            _exchangeProcessor.PartialResponseTextProcessed += OnPartialTextProcessed;
            // The final response text goes to the same partial-text handler, so it is promised on
            // the board rather than posted directly.
            _exchangeProcessor.ResponseTextProcessed += OnPartialTextProcessed;
            _exchangeProcessor.ResponseActionProcessed += OnActionProcessed;
            
            _multiplayer = EchoApp.GetSharedSystem<ExploreMultiplayerSystem>();
            _multiplayer.ScenarioStateChangeRequested += OnScenarioStateChangeRequested;
            _multiplayer.LobbySceneLoadEvent += OnLobbySceneLoadEvent;
            _multiplayer.LeftRoom += OnLeftRoom;
            
            _chatViewer = EchoExplore.aiChat.ChatViewer;
            // Subscribed on the board rather than the viewer, so input keeps arriving when the
            // board's viewer changes; ResetDebugConversation subscribes again after Clear removes
            // this.
            _messageBoard.TextAddedFromUserInput += OnTextAddedFromUserInputField;
        }

        /// <summary>
        /// Hook for subclasses to run a routine before setup; returning null makes the calling
        /// coroutine wait one frame.
        /// </summary>
        protected virtual IEnumerator OnBeforeStartingRoutine()
        {
            return null;
        }
        
        public void StartConversation()
        {
            // Repeated calls during or after setup start nothing, because the flag is already set.
            if (IsInConversation)
                return;
            
            StartingConversation = true;
            
            StartCoroutine(StartDebugConversationRoutine());
            
            // Set after StartCoroutine; with the base hook the routine first yields a frame, so
            // OnStartFailed runs after this line and its reset to false stands.
            IsInConversation = true;
        }

        private IEnumerator StartDebugConversationRoutine()
        {
            yield return OnBeforeStartingRoutine();
            
            // Ensure OpenAI is initialized before running the conversation.
            if (!_aiSystem.InitializedOpenAI)
            {
                // The coroutine polls the task each frame rather than awaiting it, keeping the
                // work on Unity's main loop.
                Task<RequestResult> initializationTask = _aiSystem.InitializeOpenAIAsync(_aiChatKey);
                
                while (!initializationTask.IsCompleted)
                    yield return Task.Yield();

                // Result is read only when the task completed successfully, so a faulted task
                // reports its exception message instead of the result's error.
                if (!initializationTask.IsCompletedSuccessfully || !initializationTask.Result.success)
                {
                    OnStartFailed(initializationTask.Exception?.GetBaseException().Message ?? initializationTask.Result.error);
                    yield break;
                }
            }
            
            yield return DebugConversationInitializationRoutine();
            // A failure inside setup cleared IsInConversation through OnStartFailed, so the
            // routine ends here without raising StartedConversation.
            if (!IsInConversation)
                yield break;
            
            // Finished loading the conversation, inform the system that the conversation has started for any listeners.
            StartingConversation = false;
            StartedConversation?.Invoke();
        }

        private void OnTextAddedFromUserInputField(string text)
        {
            // The player's text is stored and shown first, and then the exchange starts.
            _messageBoard.PostMessage(_debugPlayerUser, _debugAiUser, text);
            StartCoroutine(ProcessTextMessageRoutine(text)); 
        }

        private IEnumerator DebugConversationInitializationRoutine()
        {
            ConversationData config = DebugConversationData;
            AICharacterData characterData = config.characterData;
            
            // The name is built through AISystem from organization, scenario title and character
            // identifier.
            string assistantName = AISystem.FormatAssistantName(
                config.organization, 
                config.scenarioTitle, 
                characterData.characterIdentifier
            );

            string instructions = string.Join(" ", DEBUG_INSTRUCTIONS);
            
            // The model is fixed to GPT-4o here rather than read from the AI system's settings.
            var createAssistantData = new CreateAssistantRequest(Model.GPT4o, assistantName, null, instructions);
            Task<AssistantResponse> assistantTask = _aiSystem.CreateAssistantTask(createAssistantData);

            while (!assistantTask.IsCompleted)
                yield return Task.Yield();

            if (!assistantTask.IsCompletedSuccessfully)
            {
                OnStartFailed(assistantTask.Exception?.GetBaseException().Message);
                yield break;
            }

            _debugAssistant = assistantTask.Result;
            // The id is recorded before thread creation, so it is stored even if the thread step
            // fails.
            PlayerPrefUtility.AddString(DEBUG_ASSISTANT_IDS_KEY, _debugAssistant.Id);
            
            // The AI user is registered and both users are set on the viewer before the first
            // status line, so board calls that read the viewer's AI and input users find this
            // pair.
            _messageBoard.AddUser(_debugAiUser);
            EchoExplore.aiChat.ChatViewer.SetInputUser(_debugPlayerUser);
            EchoExplore.aiChat.ChatViewer.SetAIUser(_debugAiUser);
            
            if (!_chatViewer.IsOpened)
                _chatViewer.Open();
            
            // Posted with no recipient, so it appears in the viewer but is neither stored nor
            // synced.
            _messageBoard.PostMessage(_debugPlayerUser, null, "Created assistant");
            
            Task<ThreadResponse> threadTask = _aiSystem.CreateThreadAsync(_debugAssistant);

            while (!threadTask.IsCompleted)
                yield return Task.Yield();
            
            if (!threadTask.IsCompletedSuccessfully)
            {
                OnStartFailed(threadTask.Exception?.GetBaseException().Message);
                yield break;
            }

            _debugThread = threadTask.Result;

            _messageBoard.PostMessage(_debugPlayerUser, null, "Created thread");

            // Bundles the ids, voice and language that later text exchanges read through
            // _selectedSessionData.
            SetSelectedSession(new AICharacterSessionData
            {
                characterName = characterData.characterContent.name,
                assistantId = _debugAssistant.Id,
                threadId = _debugThread.Id,
                voiceId = characterData.characterContent.voiceIdentifier,
                language = characterData.characterContent.language
            });
            
        }
        
        /// <summary>
        /// A failed setup leaves the conversation closed, so StartConversation can try again.
        /// </summary>
        private void OnStartFailed(string error)
        {
            Debug.LogError($"[DebugAICharacter] Failed to set up the debug conversation: {error}");
            StartingConversation = false;
            IsInConversation = false;
        }

        [ContextMenu("Delete Thread")]
        public void DeleteThread()
        {
            // Does nothing until a thread exists; the delete request is not awaited, and
            // _debugThread keeps its value.
            if (_debugThread == null)
                return;
            
            AISystem aiSystem = EchoApp.GetSharedSystem<AISystem>();
            aiSystem.DeleteThreadAsync(_debugThread.Id);
        }
        
        private void OnScenarioStateChangeRequested(ScenarioStateChangeRequest stateChange)
        {
            // Only the start of a scenario load ends the debug session; other state changes are
            // ignored.
            if (stateChange == ScenarioStateChangeRequest.SCENARIO_LOAD_STARTED)
            {
                _selectedSessionData = default;
                
                if (_chatViewer.IsOpened)
                    _chatViewer.Close();
                
                // IsInConversation stays true here, which lets ResetDebugConversation rebuild the
                // setup later.
                StopDebugConversation();
            }
        }
        
        private void StopDebugConversation()
        {
            // Both an assistant and a thread must exist; otherwise nothing is removed.
            if (_debugAssistant == null || _debugThread == null)
                return;
            
            _messageBoard.RemoveUser(_debugAiUser);
            
            // The delete requests are started without awaiting, and the fields are cleared at
            // once, so ResetDebugConversation sees the pair as gone.
            _aiSystem.DeleteThreadAsync(_debugThread.Id);
            _aiSystem.DeleteAssistantAsync(_debugAssistant.Id);
            
            _debugAssistant = null;
            _debugThread = null;
        }
        
        private void OnLeftRoom()
        {
            ResetDebugConversation();
        }
        
        private void OnLobbySceneLoadEvent(LobbySceneLoadType loadType)
        {
            // Only a reload triggers the rebuild; other lobby load types are ignored.
            if (loadType == LobbySceneLoadType.RELOADED)
            {
                ResetDebugConversation();
            }
        }

        /// <summary>
        /// Setup is rebuilt only after StopDebugConversation has cleared the assistant or thread. A
        /// still-live pair is kept, and the board is not wiped; a first setup still running goes on.
        /// </summary>
        private void ResetDebugConversation()
        {
            if (!IsInConversation || StartingConversation)
                return;
            
            if (_debugAssistant != null && _debugThread != null)
                return;
            
            // Clearing the board drops its input listeners, this character's own too.
            _messageBoard.Clear();
            // Without this, text typed after the reset would no longer reach
            // ProcessTextMessageRoutine.
            _messageBoard.TextAddedFromUserInput += OnTextAddedFromUserInputField;
            
            // Rebuilds only the assistant and thread; OpenAI initialization is not checked again,
            // and StartedConversation is not raised.
            StartCoroutine(DebugConversationInitializationRoutine());
        }

        private void SetSelectedSession(AICharacterSessionData data)
        {
            _selectedSessionData = data;
        }
        
        private IEnumerator ProcessTextMessageRoutine(string text)
        {
            // The AI's loading indicator is shown before the exchange starts.
            _messageBoard.LoadMessage(_debugAiUser);
            
            _exchangeProcessor.ProcessType = ConversationType.TEXT;
            TextExchangeRunner textRunner = 
                _exchangeProcessor.GetTextExchanger(_debugAssistant, text, _selectedSessionData);

            // A null runner becomes a completed task, so the loop ends at once;
            // destroyCancellationToken ends the run when this component is destroyed.
            Task processingTask = textRunner?.RunAsync(destroyCancellationToken) ?? Task.CompletedTask;
            
            while (!processingTask.IsCompleted)
                yield return Task.Yield();

            // A failed exchange is reported and its loading indicator removed.
            if (processingTask.IsFaulted)
            {
                // A cancelled run is not IsFaulted, so it reaches neither this log nor the cancel
                // below.
                Debug.LogError($"[DebugAICharacter] Text exchange failed: {processingTask.Exception.GetBaseException().Message}");
                _messageBoard.CancelMessageLoad(_debugAiUser);
            }
        }
        
        private IEnumerator PostMessageWithDelayRoutine(string speakerName, string text)
        {
            // Waits until the viewer has no promised text, so the action note comes after the
            // streamed reply.
            while (_chatViewer.IsPromisingMessages)
                yield return null;
            
            _messageBoard.PostMessage(_debugAiUser, _debugPlayerUser, text);
        }
        
        private void OnActionProcessed(AICharacterAction action)
        {
            string speakerName = _selectedSessionData.characterName;
            // For action point on object Lobby Floor, the text is "Performed action: point on
            // Lobby Floor".
            string text = "Performed action: " + action.action + " on " + action.objectName;

            StartCoroutine(PostMessageWithDelayRoutine(speakerName, text));
        }
        
        private void OnPartialTextProcessed(string text)
        {
            // Every update, partial or final, is only promised on the board, because
            // PostPartialMessageAsAI does not add to the history.
            _messageBoard.PostPartialMessageAsAI(_debugAiUser, text);
        }
    }
}
