using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using WaitFor = Utilities.Extensions.WaitFor;
using Echo.AI;

namespace Echo
{
    /// <summary>
    /// Chat panel for one AI user at a time. It shows a placeholder entry while a reply loads or
    /// streams, and later text replaces that entry.
    /// </summary>
    public class AIChatViewer : MonoBehaviour
    {
        [HeaderAttribute("Visibility Settings")]
        [SerializeField]
        private float fadeDuration = 0.25f;

        [SerializeField]
        private bool _showInputHint = true;

        [HeaderAttribute("Components")]
        [SerializeField]
        private TMP_InputField inputField;
        [SerializeField]
        private CanvasGroup _canvasGroup;

        [HeaderAttribute("Settings")]
        [SerializeField]
        private GameObject chatEntryObject;
        [SerializeField]
        private ScrollRect chatScrollView;
        [SerializeField]
        private AIChatMessageBoard _messageBoard;

        [HeaderAttribute("Events")]
        [SerializeField]
        private UnityEvent _onInputFieldValueIsEmpty;
        [SerializeField]
        private UnityEvent _onInputFieldValueHasString;

        [HeaderAttribute("Localized strings")]
        [SerializeField]
        private LocalizedString _chatInputHint;
        [SerializeField]
        private LocalizedString _chatTypingMessage;
        [SerializeField]
        private LocalizedString _chatRecordingMessage;
        [SerializeField]
        private LocalizedString _chatResponseBusy;
        
        public bool IsOpened { get; private set; }
        public ChatUser InputUser { get; private set; }
        public ChatUser AIUser { get; private set; }
        /// <summary>
        /// The EventSystem must exist; a null EventSystem.current would throw here.
        /// </summary>
        public bool HasFocusedInputField => EventSystem.current.currentSelectedGameObject == inputField.gameObject || inputField.isFocused;
        /// <summary>
        /// The routine field is set to null when the routine ends, so it doubles as the running
        /// flag.
        /// </summary>
        public bool IsPromisingMessages => _promisedMessageRoutine != null;
        public bool HasPromisedMessages => _promisedMessages.Count > 0;
        
        private float _graceTime;
        private ChatUser _lastAIUser;
        private Coroutine _chatLoadingRoutine;
        private Coroutine _promisedMessageRoutine;
        private TMP_Text _placeholderText;
        private readonly List<ChatMessageContainer> _chatMessageList = new List<ChatMessageContainer>();
        private readonly Queue<string> _promisedMessages = new Queue<string>();
        private bool _isHoldingRecordingButton;
        public event Action<string> TextInputSubmitted;
        public event Action StartedPressingRecordingButton;
        public event Action StoppedPressingRecordingButton;
        
        private bool IsLoadingMessage => _chatLoadingRoutine != null;
        
        private void OnEnable()
        {
            _messageBoard.SetViewer(this);
            
            ContinuePromiseIfPossible();
        }

        private void OnDisable()
        {
            if (IsLoadingMessage)
            {
                // The placeholder entry belongs to the stopped routine, so it is removed to avoid
                // leaving an empty or half-filled line.
                MonoBehaviourUtility.CleanupCoroutine(this, ref _chatLoadingRoutine);
                DestroyLastMessage();
            }

            if (IsPromisingMessages)
            {
                MonoBehaviourUtility.CleanupCoroutine(this, ref _promisedMessageRoutine);
                DestroyLastMessage();
            }
        }

        private void Start()
        {
            if (inputField != null)
            {
                inputField.onEndEdit.AddListener(OnSubmit);
                _placeholderText = inputField.placeholder.GetComponent<TMP_Text>();
            }
        }

        private void Update()
        {
            // Tab toggles focus in and out of the input, but only while input is allowed.
            if (Keyboard.current == null || !Keyboard.current.tabKey.wasPressedThisFrame
                || !inputField.interactable)
            {
                return;
            }
            
            if (HasFocusedInputField)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            else
            {
                FocusInputField();
            }
        }
        
        /// <summary>
        /// Check whether the given user can be posted in the chat viewer.
        /// </summary>
        /// <param name="user"></param>
        public bool CanPost(ChatUser user)
        {
            var type = user.userType;

            return type switch
            {
                ChatUserType.PLAYER => user == InputUser,
                ChatUserType.AI => user == AIUser,
                _ => false
            };
        }
        
        /// <summary>
        /// Check whether the given from and to user can be posted in the chat viewer.
        /// </summary>
        /// <param name="to"></param>
        /// <param name="from"></param>
        public bool CanPost(ChatUser from, ChatUser to)
        {
            var type = from.userType;

            return type switch
            {
                ChatUserType.PLAYER => to == AIUser || (to == null && from == InputUser),
                ChatUserType.AI => from == AIUser,
                _ => false
            };
        }
        
        /// <summary>
        /// Enables or disables the ability for the player to write messages.
        /// </summary>
        public void EnableUserInput(bool value)
        {
            if (inputField == null)
            {
                return;
            }

            inputField.interactable = value;
        }
        
        /// <summary>
        /// Changes the chat input's placeholder text depending on the given hint.
        /// </summary>
        /// <param name="hint"></param>
        public void SetInputHint(AIChatInputHint hint)
        {
            switch (hint)
            {
                case AIChatInputHint.EMPTY:
                    _placeholderText.text = string.Empty;
                    break;
                case AIChatInputHint.USAGE:
                    _placeholderText.fontStyle = FontStyles.Normal;
                    _placeholderText.SetLocalizedString(_chatInputHint);
                    break;
                case AIChatInputHint.TYPING:
                    _placeholderText.fontStyle = FontStyles.Normal;
                    _placeholderText.SetLocalizedString(_chatTypingMessage);
                    break;
                case AIChatInputHint.RECORDING:
                    _placeholderText.fontStyle = FontStyles.Italic;
                    _placeholderText.SetLocalizedString(_chatRecordingMessage);
                    break;
                case AIChatInputHint.BUSY_CHARACTER:
                    _placeholderText.fontStyle = FontStyles.Italic;
                    _placeholderText.SetLocalizedString(_chatResponseBusy);
                    break;
            }
        }
        
        /// <summary>
        /// Sets the user that is responsible for writing messages through this chat viewer.
        /// </summary>
        /// <param name="user"></param>
        public void SetInputUser(ChatUser user)
        {
            InputUser = user;
        }
        
        /// <summary>
        /// Sets the AI user that the chat viewer is currently conversing with.
        /// </summary>
        /// <param name="user"></param>
        public void SetAIUser(ChatUser user)
        {
            // Clearing the AI user keeps the displayed chat and _lastAIUser, so a pending promise
            // can still resume later.
            if (user == null)
            {
                AIUser = null;
                return;   
            }
            
            AIUser = user;
            _lastAIUser = user;
            
            // Clear the message board from all current messages and start anew with the given AI user.
            StopAllCoroutines();
            _chatLoadingRoutine = null;
            _promisedMessageRoutine = null;
            DestroyAllChatMessages();

            FillChatWithMessages(AIUser);
        }
        
        /// <summary>
        /// Opens the chat viewer by updating its visibility and user interface state.
        /// </summary>
        public void Open()
        {
            if (IsOpened)
            {
                return;
            }

            // Cancels any running fade, including a close, so a reopen during close does not get
            // disabled when that fade finishes.
            LeanTween.cancel(this.gameObject);

            // Starting from alpha 0 only when it was hidden lets a reopen mid-fade continue from
            // the current alpha.
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
                _canvasGroup.alpha = 0.0f;
            }
            
            LeanTween.alphaCanvas(_canvasGroup, 1f, fadeDuration);
            IsOpened = true;
        }
        
        /// <summary>
        /// Closes the chat viewer by updating its visibility and user interface state.
        /// </summary>
        public void Close(bool clearChat = false)
        {
            if (!IsOpened)
            {
                return;
            }
            
            // Deactivation waits until the fade completes; clearing, if requested, runs after it.
            var onCompleteAction = (Action)Disable;
            if (clearChat)
            {
                onCompleteAction += ClearChat;
            }

            LeanTween.alphaCanvas(_canvasGroup, 0f, fadeDuration).setOnComplete(onCompleteAction);
            
            IsOpened = false;
        }

        private void Disable()
        {
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Invokes an event signaling the chat viewer's record button is held down.
        /// </summary>
        public void OnVoiceInputRecordButtonHeld()
        {
            // Guards against repeated hold calls so each press raises the start event only once.
            if (_isHoldingRecordingButton)
            {
                return;
            }

            _isHoldingRecordingButton = true;
            StartedPressingRecordingButton?.Invoke();
        }
        
        /// <summary>
        /// Invokes an event signaling the chat viewer's record button is released.
        /// </summary>
        public void OnVoiceInputRecordButtonReleased()
        {
            if (!_isHoldingRecordingButton)
            {
                return;
            }
            
            _isHoldingRecordingButton = false;
            StoppedPressingRecordingButton?.Invoke();
        }
        
        public void OnTextInputSubmitButtonPressed()
        {
            var submittedText = inputField.text;
            OnTextInputSubmitted(submittedText);
            inputField.text = string.Empty;
        }

        private void OnTextInputSubmitted(string text)
        {
            if (string.IsNullOrEmpty(text)) {
                return;
            }

            TextInputSubmitted?.Invoke(text);
        }
        
        /// <summary>
        /// Adds messages that will appear in the chat as the board awaits promised messages.
        /// If the board is already awaiting promised messages, then add the message to the queue.
        /// </summary>
        /// <param name="speakerName"></param>
        /// <param name="text"></param>
        /// <param name="color"></param>
        /// <param name="postFrequency"></param>
        /// <param name="graceTime"></param>
        public void PromiseMessage(string speakerName, string text, Color color, float postFrequency,
            float graceTime = 0f)
        {
            // Coroutines cannot start on an inactive object, so the promise is dropped entirely.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            _graceTime = graceTime;

            // The text is queued even when a routine is already running; that routine picks it up.
            _promisedMessages.Enqueue(text);
            if (IsPromisingMessages)
            {
                return;
            }
            
            // A running loading routine already owns a placeholder entry, which is reused instead
            // of adding another.
            if (IsLoadingMessage)
            {
                MonoBehaviourUtility.CleanupCoroutine(this, ref _chatLoadingRoutine);
            }
            else
            {
                AddPlaceholderMessage(speakerName, color);
            }
            
            _promisedMessageRoutine = StartCoroutine(ReplaceExistingMessageWithPromisedRoutine(speakerName, color, postFrequency));            
        }

        /// <summary>
        /// Loops a text's characters as a chat loading routine visible at the character set.
        /// </summary>
        /// <param name="characterName"></param>
        /// <param name="color"></param>
        /// <param name="maxTime"></param>
        public void SetChatLoading(string characterName, Color color, float maxTime = 60.0f)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // Cancel the chat loading routine if it's currently running.
            if (IsLoadingMessage)
            {
                MonoBehaviourUtility.CleanupCoroutine(this, ref _chatLoadingRoutine);
            }

            if (IsPromisingMessages)
            {
                CompleteMessagePromise();
            }
            
            // Add placeholder message to the chat.
            _chatLoadingRoutine = StartCoroutine(ChatLoadingRoutine(characterName, color, maxTime));
        }
        
        /// <summary>
        /// Cancels the chat loading routine.
        /// </summary>
        public void CancelChatLoading()
        {
            if (!IsLoadingMessage)
            {
                return;
            }

            MonoBehaviourUtility.CleanupCoroutine(this, ref _chatLoadingRoutine);
            DestroyLastMessage();
            ScrollToBottom();
        }

        /// <summary>
        /// Destroys all chat messages.
        /// </summary>
        public void ClearChat()
        {
            DestroyAllChatMessages();
            if (IsOpened)
            {
                ScrollToBottom();
            }
        }

        /// <summary>
        /// Adds a displayed message on the message board.
        /// If the last message is a placeholder message, due to loading routines or promised messages, then replace it.
        /// </summary>
        /// <param name="speakerName"></param>
        /// <param name="text"></param>
        /// <param name="speakerColor"></param>
        public void PostMessage(string speakerName, string text, Color speakerColor)
        {
            // Replace the loading message with the actual AI message.
            if (IsLoadingMessage)
            {
                // While loading, the placeholder is overwritten instead of adding a new entry.
                var textMessage = FormatDialogueText(speakerName, text, speakerColor);
                ReplaceLastMessageText(textMessage);
                
                // Stop the chat loading routine.
                MonoBehaviourUtility.CleanupCoroutine(this, ref _chatLoadingRoutine);
            }
            else
            {
                if (IsPromisingMessages)
                {
                    CompleteMessagePromise();
                }

                // Keeps the visible entries at most chatMessageLimit by dropping the oldest first.
                if (_chatMessageList.Count >= _messageBoard.chatMessageLimit)
                {
                    DestroyOldestMessage();
                }
                AddMessageContainer(speakerName, text, speakerColor);

                ScrollToBottom();
            }
        }

        private void AddMessageContainer(string speakerName, string text, Color speakerColor)
        {
            // Add the new message
            var container = new ChatMessageContainer
            {
                messageText = text,
                textComponent = Instantiate(chatEntryObject, chatScrollView.content).GetComponent<TMP_Text>()
            };
            container.textComponent.text = FormatDialogueText(speakerName, text, speakerColor);
            _chatMessageList.Add(container);
        }
        
        private void ContinuePromiseIfPossible()
        {
            // Resumes only if texts are still queued after the panel was disabled, using the last
            // AI user's name and colour.
            if (_promisedMessages.Count == 0 || _lastAIUser == null)
            {
                return;
            }

            var speakerName = _lastAIUser.userName;
            var color = _lastAIUser.textColor;
            AddPlaceholderMessage(speakerName, color);
            
            const float postFrequency = 0.15f;
            _promisedMessageRoutine = StartCoroutine(ReplaceExistingMessageWithPromisedRoutine(speakerName, color, postFrequency));
        }

        private IEnumerator ReplaceExistingMessageWithPromisedRoutine(string speakerName, Color color, float postFrequency)
        {
            float maxTime = Time.time + _graceTime;
            // Keeps running until the queue is empty and the grace period has passed, so late
            // chunks still land in the same entry.
            while (_promisedMessages.Count != 0 || Time.time < maxTime)
            {
                if (_promisedMessages.Count != 0)
                {
                    var message = _promisedMessages.Dequeue();
                    var textMessage = FormatDialogueText(speakerName, message, color);
                    ReplaceLastMessageText(textMessage);   
                }

                // Records the queue size before waiting so any message that arrives during the
                // wait can be detected.
                var lastMessageCount = _promisedMessages.Count;
                yield return WaitFor.Seconds(postFrequency);
                
                // If a new message had arrived while waiting: update total time to wait.
                if (_promisedMessages.Count > lastMessageCount)
                {
                    // Each new arrival pushes the deadline out by another grace period.
                    maxTime = Time.time + _graceTime;
                }
            }
            
            _promisedMessageRoutine = null;
        }

        private IEnumerator ChatLoadingRoutine(string speakerName, Color speakerColor, float maxDuration)
        {
            var elapsedTime = 0.0f;
            var dots = new[] { string.Empty, ".", "..", "..." };
            var dotIndex = 0;
            
            AddPlaceholderMessage(speakerName, speakerColor);

            while (elapsedTime < maxDuration)
            {
                // Update the last message by appending dots.
                ReplaceLastMessageText(FormatDialogueText(speakerName, dots[dotIndex], speakerColor));
                // Cycles through "", ".", "..", "..." every 0.25 s, so one full cycle takes 1 s.
                dotIndex = (dotIndex + 1) % dots.Length; // Cycle through dot patterns.

                yield return new WaitForSeconds(0.25f);
                elapsedTime += 0.25f;
            }

            // Only a timeout reaches here, since cancellation stops the routine earlier; the
            // unanswered placeholder is then removed.
            if (elapsedTime >= maxDuration)
            {
                DestroyLastMessage();
                ScrollToBottom();
            }
            
            _chatLoadingRoutine = null;
        }

        /// <summary>
        /// Set the text of the last of the chat container.
        /// </summary>
        /// <param name="newMessage"></param>
        private void ReplaceLastMessageText(string newMessage)
        {
            if (_chatMessageList.Count > 0) // Check if there are active message containers
            {
                var lastContainer = _chatMessageList[^1]; // Get the most recent message container
                lastContainer.messageText = newMessage; // Replace stored message text
                lastContainer.textComponent.text = newMessage; // Update UI message text
                
                ScrollToBottom();
            }
        }

        private static string FormatDialogueText(string speakerName, string text, Color speakerColor)
        {
            // The RGB hex drops alpha, so speaker colours always render opaque.
            var colorHex = ColorUtility.ToHtmlStringRGB(speakerColor);
            return $"<b><color=#{colorHex}>{speakerName}</color></b>: {text}";
        }

        public void CompleteMessagePromise()
        {
            if (_promisedMessages.Count != 0)
            {
                // Only the newest queued text is kept; earlier ones are discarded, since each
                // replaces the same entry.
                string lastMessage = null;
                while (_promisedMessages.Count != 0)
                {
                    lastMessage = _promisedMessages.Dequeue();
                }
                // Formatted as the routine does, with the promising AI user's name and colour.
                ReplaceLastMessageText(FormatDialogueText(_lastAIUser.userName, lastMessage, _lastAIUser.textColor));
            }
            
            MonoBehaviourUtility.CleanupCoroutine(this, ref _promisedMessageRoutine);
        }

        private class ChatMessageContainer
        {
            public string messageText { get; set; }
            public TMP_Text textComponent { get; set; }

            public void Destroy()
            {
                UnityEngine.Object.Destroy(textComponent.gameObject);
                
                messageText = null;
                textComponent = null;
            }
        }

        private void DestroyOldestMessage()
        {
            if (_chatMessageList.Count == 0)
            {
                return;
            }

            // Destroy all text components
            _chatMessageList[0].Destroy();
            _chatMessageList.RemoveAt(0);
        }
        
        private void DestroyLastMessage()
        {
            var lastMessageIndex = _chatMessageList.Count - 1;

            if (lastMessageIndex < 0)
            {
                return;
            }

            _chatMessageList[lastMessageIndex].Destroy();
            _chatMessageList.RemoveAt(lastMessageIndex);
        }

        private void ScrollToBottom()
        {
            Canvas.ForceUpdateCanvases();
            chatScrollView.verticalNormalizedPosition = 0f;
        }

        private void FillChatWithMessages(ChatUser user)
        {
            var messages = _messageBoard.GetAIMessages(user);
            // Shows only the newest chatMessageLimit messages. For example, 30 messages with a
            // limit of 20 start at index 10.
            var startIndex = Mathf.Max(0, messages.Count - _messageBoard.chatMessageLimit);
            for (var i = startIndex; i < messages.Count; i++)
            {
                var message = messages[i];
                var speaker = message.user;
                AddMessageContainer(speaker.userName, message.text, speaker.textColor);   
            }
            ScrollToBottom();
        }

        private void DestroyAllChatMessages()
        {
            foreach (var container in _chatMessageList)
            {
                container.Destroy();
            }
            _chatMessageList.Clear();
        }

        private void OnSubmit(string text)
        {
            var keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return;
            }
            // onEndEdit also fires on focus loss, so only an Enter key held down counts as a
            // submit.
            if (keyboard.enterKey.isPressed || keyboard.numpadEnterKey.isPressed)
            {
                OnTextInputSubmitted(text);
                inputField.text = string.Empty;
            }
        }

        /// <summary>
        /// Called on the OnInputFieldValueChanged is called.
        /// </summary>
        /// <param name="value"></param>
        public void OnInputFieldValueChanged(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                _onInputFieldValueIsEmpty?.Invoke();
            }
            else
            {
                _onInputFieldValueHasString?.Invoke();
            }
        }

        /// <summary>
        /// Called when the input field is selected.
        /// </summary>
        public void OnInputFieldSelected()
        {
            SetInputHint(AIChatInputHint.TYPING);
        }

        /// <summary>
        /// Called when the input field is deselected.
        /// </summary>
        public void OnInputFieldDeselected()
        {
            SetInputHint(_showInputHint ? AIChatInputHint.USAGE : AIChatInputHint.EMPTY);
        }
        
        /// <summary>
        /// Focuses the input field so that it can be typed in automatically.
        /// </summary>
        public void FocusInputField()
        {
            StartCoroutine(FocusRoutine(inputField));
        }

        private void AddPlaceholderMessage(string speakerName, Color speakerColor)
        {
            // Posting empty text creates the entry that later routines overwrite; this also
            // completes any running promise first.
            PostMessage(speakerName, string.Empty, speakerColor);
        }
        
        private static IEnumerator FocusRoutine(TMP_InputField field)
        {
            if (!field.gameObject.activeInHierarchy)
            {
                yield break;
            }

            if (EventSystem.current == null)
            {
                Debug.LogWarning("No EventSystem in scene; cannot focus input field.");
                yield break;
            }
            
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            // Activation waits one frame after selection so the field is ready when it is
            // activated.
            yield return null;
            field.ActivateInputField();
            field.MoveTextEnd(false);
        }
    }

}
