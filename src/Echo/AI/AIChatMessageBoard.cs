/*
 * Keeps the chat state between users and AI characters and passes display work to an optional
 * AIChatViewer. Users are held in a list, and messages are stored per AI user, so each history
 * holds both sides of that AI's conversation. Posting stores a message, hands it to the
 * synchronizer, and then shows it only if the viewer accepts the sender and recipient. Viewer
 * input events are raised again as the board's own events. The exporter and synchronizer are
 * attached with their Enable methods and detached with the matching Disable methods, and Clean and
 * Clear wipe the messages (and, for Clear, the users) and close the viewer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Echo.AI
{
    [CreateAssetMenu(fileName = "AIChatMessageBoard", menuName = "Echo/AI/AIChatMessageBoard")]
    public class AIChatMessageBoard : ScriptableObject, IChatMessageBoard
    {
        /// <summary>
        /// Registered users in insertion order; GetUsers filters this list by type, and nothing
        /// stops the same user being added twice.
        /// </summary>
        private readonly List<ChatUser> _users = new();
        /// <summary>
        /// One history per AI user, created when its first message is stored, so an entry holds at
        /// least one message until Clean clears the map.
        /// </summary>
        private readonly Dictionary<ChatUser, List<ChatMessage>> _messageMap = new();
        
        private IChatSynchronizer _synchronizer;
        private IChatExporter _exporter;

        // The amount of time to wait before actually posting the AI's response.
        public const float PROMISE_POST_INTERVAL = 0.15f;

        // The maximum amount of time to wait for the AI's response to be completed.
        // Otherwise, the response will be posted regardless of whether the AI has finished responding.
        public const float PROMISE_GRACE_TIME = 20f;
        
        /// <summary>
        /// Set only through SetViewer; display calls that check it for null are skipped when no
        /// viewer is set, while storing and syncing still happen.
        /// </summary>
        public AIChatViewer Viewer { get; private set; }
        
        public bool HasFocusInUI => Viewer != null && Viewer.HasFocusedInputField;
        public bool HasPendingPartialText => Viewer != null && Viewer.IsPromisingMessages;

        /// <summary>
        /// True once any AI user has a stored message; messages posted with a null recipient are
        /// never stored, so they do not count.
        /// </summary>
        public bool HasMessages => _messageMap.Count > 0;

        [SerializeField] public int chatMessageLimit = 25;

        public event System.Action<string> TextAddedFromUserInput;
        public event System.Action StartedPressingRecordingButton;
        public event System.Action StoppedPressingRecordingButton;
        
        /// <summary>
        /// Unsubscribes from the previous viewer before subscribing to the new one, so input is
        /// forwarded once even when the same viewer is set again.
        /// </summary>
        public void SetViewer(AIChatViewer viewer)
        {
            if (Viewer != null)
            {
                Viewer.TextInputSubmitted -= OnTextInputSubmitted;
                Viewer.StartedPressingRecordingButton -= OnStartedPressingRecordingButton;
                Viewer.StoppedPressingRecordingButton -= OnStoppedPressingRecordingButton;
            }
            
            Viewer = viewer;
            Viewer.TextInputSubmitted += OnTextInputSubmitted;
            Viewer.StartedPressingRecordingButton += OnStartedPressingRecordingButton;
            Viewer.StoppedPressingRecordingButton += OnStoppedPressingRecordingButton;
        }

        public List<ChatMessage> GetAIMessages(ChatUser ai)
        {
            // When the AI has no history, a new empty list is returned without being added to the
            // map, so changes made to it are not kept.
            return _messageMap.TryGetValue(ai, out List<ChatMessage> messages) ? messages : new();
        }
        
        public ChatUser[] GetUsers(ChatUserType type)
        {
            // For example, with users [AI A, Player P, AI B] and type AI, the result is [A, B] in
            // list order.
            var matches = new List<ChatUser>();
            
            foreach (ChatUser user in _users)
            {
                if (user.userType == type)
                    matches.Add(user);
            }
            
            return matches.ToArray();
        }
        
        public void AddUser(ChatUser user)
        {
            // No duplicate check; if a user is added twice, RemoveUser(ChatUser) removes only the
            // first occurrence.
            _users.Add(user);
        }

        public void RemoveUser(ChatUser user)
        {
            _users.Remove(user);
        }
        
        public void RemoveUser(string userName)
        {
            // Only the first user with a matching name is removed; later users with the same name
            // stay listed.
            int index = _users.FindIndex(user => user.userName == userName);
            
            if (index == -1)
                return;
            
            _users.RemoveAt(index);
        }

        public void EnableUserInput(bool value)
        {
            if (Viewer == null)
                return;
            
            Viewer.EnableUserInput(value);
        }

        public void FocusUserInput()
        {
            if (Viewer == null)
                return;
            
            Viewer.FocusInputField();
        }
        
        public void SetInputHint(AIChatInputHint hint)
        {
            if (Viewer == null)
                return;
            
            Viewer.SetInputHint(hint);
        }
        
        public void PostMessageAsPlayer(ChatUser player, string message)
        {
            // The recipient is whichever AI user the viewer currently has set, not a value passed
            // in by the caller.
            ChatUser ai = Viewer.AIUser;
            
            if (ai == null)
            {
                Debug.LogError("[AIChatMessageBoard] No AI user is focused in the conversation.");
                return;
            }
            
            PostMessage(player, ai, message);
        }
        
        public void PostMessageAsAI(ChatUser ai, string message)
        {
            // Mirrors PostMessageAsPlayer: the player recipient is the viewer's current input
            // user.
            ChatUser player = Viewer.InputUser;
            
            if (player == null)
            {
                Debug.LogError("[AIChatMessageBoard] No player user is focused in the conversation.");
                return;
            }
            
            PostMessage(ai, player, message);
        }
        
        public void EnableExport(UserInOrganization user, IChatExporter exporter)
        {
            _exporter = exporter;
            // The exporter receives the board's message dictionary itself together with the user,
            // not a copy of the messages.
            _exporter.Initialize(user, _messageMap);
        }
        
        public void DisableExport()
        {
            // Null-conditional, so disabling before enabling, or disabling twice, does nothing.
            _exporter?.DeInitialize();
            _exporter = null;
        }
        
        public void ExportChatMessages(string playThroughIdentifier)
        {
            if (_exporter == null)
            {
                Debug.LogWarning("[AIChatMessageBoard] Cannot export chat messages, no exporter is set.");
                return;
            }
            
            _exporter.Export(playThroughIdentifier);
        }

        public void EnableSynchronization(IChatSynchronizer synchronizer)
        {
            _synchronizer = synchronizer;
            // The synchronizer receives the board itself; the synchronize flags on PostMessage,
            // LoadMessage and CancelMessageLoad let a caller apply a change here without passing
            // it back out to the synchronizer.
            _synchronizer.Initialize(this);
        }
        
        public void DisableSynchronization()
        {
            _synchronizer?.DeInitialize();
            _synchronizer = null;
        }
        
        public void PostMessage(ChatUser from, ChatUser to, string message, bool synchronize = true)
        {
            // A null recipient skips storing and syncing, but the text can still be shown, so such
            // lines appear only in the viewer.
            if (to != null)
                AddMessage(from, to, message, synchronize);
            
            // The display check comes after storing, so a message that this viewer may not show is
            // still kept in the history.
            if (Viewer == null || !Viewer.CanPost(from, to))
                return;
            
            Viewer.PostMessage(from.userName, message, from.textColor);
        }
        
        public void LoadMessageAsPlayer(ChatUser player, bool synchronize = true)
        {
            // The AI comes from the viewer, and the given player becomes the user shown on the
            // loading indicator.
            ChatUser ai = Viewer.AIUser;
            
            if (ai == null)
            {
                Debug.LogError("[AIChatMessageBoard] No AI user is focused in the conversation.");
                return;
            }
            
            LoadMessage(ai, player, synchronize);
        }
        
        public void LoadMessage(ChatUser ai, ChatUser player = null, bool synchronize = true)
        {
            // The synchronizer is told before the viewer is checked, so it hears of the load even
            // when the viewer is closed or missing.
            if (synchronize)
                _synchronizer?.LoadMessage(ai, player);

            if (Viewer == null || !Viewer.IsOpened || !Viewer.CanPost(ai))
                return;
            
            // The indicator uses the player's name and colour when a player is given, otherwise
            // the AI's.
            ChatUser user = player ?? ai;
            Viewer.SetChatLoading(user.userName, user.textColor, 60f);
        }
        
        public void CancelMessageLoad(bool synchronize = true)
        {
            ChatUser ai = Viewer.AIUser;
            
            if (ai == null)
            {
                Debug.LogError("[AIChatMessageBoard] No AI user is focused in the conversation.");
                return;
            }

            CancelMessageLoad(ai, synchronize);
        }
        
        public void CancelMessageLoad(ChatUser ai, bool synchronize = true)
        {
            if (synchronize)
                _synchronizer?.CancelMessageLoad(ai);
            
            // Only an open viewer that accepts this AI removes its loading state; in every case
            // the synchronizer has already been told.
            if (Viewer == null || !Viewer.IsOpened || !Viewer.CanPost(ai))
                return;
            
            Viewer.CancelChatLoading();
        }
        
        /// <summary>
        /// The end of the stream is stored and synced even when the viewer cannot show it, or
        /// when no viewer is set.
        /// </summary>
        public void PostPartialMessageEndAsAI(ChatUser ai, string message)
        {
            // Save the incomplete portion to messages.
            AddMessage(ai, Viewer?.InputUser, message, true);
            
            if (Viewer == null || !Viewer.IsOpened || !Viewer.CanPost(ai))
                return;
            
            // The final piece is promised with only the post interval, without the grace time that
            // streamed pieces get.
            Viewer.PromiseMessage(ai.userName, message, ai.textColor, PROMISE_POST_INTERVAL);
        }
        
        public void PostPartialMessageAsAI(ChatUser ai, string message)
        {
            // Streamed pieces are only displayed; unlike PostPartialMessageEndAsAI, they are
            // neither stored nor synced.
            if (Viewer == null || !Viewer.IsOpened || !Viewer.CanPost(ai))
                return;
            
            // Display the incomplete message for subtitles.
            // If we don't complete the message from the AI, we post the message after PROMISE_GRACE_TIME.
            Viewer.PromiseMessage(ai.userName, message, ai.textColor, PROMISE_POST_INTERVAL, PROMISE_GRACE_TIME);
        }
        
        public void CompleteMessagePromiseIfPossible()
        {
            if (Viewer == null)
                return;
            
            // Completes only when IsPromisingMessages is true and HasPromisedMessages is false;
            // any other combination leaves the viewer untouched.
            if (Viewer.IsPromisingMessages && !Viewer.HasPromisedMessages)
                Viewer.CompleteMessagePromise();
        }
        
        private void OnTextInputSubmitted(string text)
        {
            // These three handlers raise viewer events again as board events, so listeners
            // subscribe to the board and keep working when the viewer is replaced.
            TextAddedFromUserInput?.Invoke(text);
        }

        private void OnStartedPressingRecordingButton()
        {
            StartedPressingRecordingButton?.Invoke();
        }
        
        private void OnStoppedPressingRecordingButton()
        {
            StoppedPressingRecordingButton?.Invoke();
        }

        private void AddMessage(ChatUser from, ChatUser to, string message, bool synchronize)
        {
            // Whichever of sender or recipient is an AI becomes the history key, so both
            // directions of a conversation go into one list; if both are AIs, the sender wins.
            ChatUser ai = GetAIUser(from, to);
            
            if (ai == null)
            {
                Debug.LogError("[AIChatMessageBoard] Could not find AI user in the conversation. from: " + from.userName + ", to: " + to.userName);
                return;
            }

            if (!_messageMap.TryGetValue(ai, out List<ChatMessage> messageHistory))
            {
                messageHistory = new();
                _messageMap.Add(ai, messageHistory);
            }
            
            var newChatMessage = new ChatMessage
            {
                user = from, 
                text = message
            };
            
            messageHistory.Add(newChatMessage);
            
            // Syncing happens only after the local add and is skipped on the early return when
            // neither user is an AI.
            if (synchronize)
                _synchronizer?.PostMessage(from, to, message);
        }
        
        /// <summary>
        /// Returns the first AI-typed user in argument order, or null when there is none.
        /// </summary>
        private ChatUser GetAIUser(params ChatUser[] users)
        {
            foreach (ChatUser user in users)
            {
                if (user.userType == ChatUserType.AI)
                    return user;
            }
            
            return null;
        }

        public void Clean()
        {
            // Only the text-input event is cleared; the recording-button events keep their
            // listeners.
            TextAddedFromUserInput = null;
            // The backup is requested while the map still holds this session's messages, before
            // the clear below.
            _exporter?.CreateBackup();
            _messageMap.Clear();
            
            if (Viewer == null)
                return;

            Viewer.ClearChat();
            
            if (Viewer.IsOpened)
                Viewer.Close();
        }

        public void ClearUsers(ChatUserType type)
        {
            // Walks backwards so that RemoveAt does not shift elements not yet visited; removing
            // index 1 of [A, B, C] moves C to index 1, which was already checked.
            for (int i = _users.Count - 1; i >= 0; i--)
            {
                if (_users[i].userType == type)
                    _users.RemoveAt(i);
            }
        }

        private void ClearUsers()
        {
            _users.Clear();
        }

        public void Clear()
        {
            // Messages and viewer are reset first, then every user of every type is removed.
            Clean();
            ClearUsers();
        }
    }
}
