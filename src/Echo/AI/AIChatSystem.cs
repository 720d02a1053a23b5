using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// The chat with AI characters: the message board all characters and the player post to, the
    /// chat panel showing it (it registers itself with the board), and the player's chat user.
    /// </summary>
    public class AIChatSystem : EchoSystem
    {
        public static readonly Color DefaultPlayerTextColor = new(0.2f, 0.6f, 1f, 1f);
        public static readonly Color DefaultAITextColor = new(1f, 0.55f, 0.1f, 1f);

        private ChatUser _playerChatUser;

        public AIChatMessageBoard MessageBoard { get; private set; }

        public AIChatViewer ChatViewer => MessageBoard.Viewer;

        /// <summary>
        /// The player, by the signed-in user's name.
        /// </summary>
        public ChatUser PlayerChatUser => _playerChatUser ??= ChatUser.Player(EchoApp.GetSharedSystem<AuthenticationSystem>(false)?.Credentials.User?.FullName ?? "Player");

        /// <summary>
        /// Whether the panel the conversation is shown on is there.
        /// </summary>
        public bool CanDoConversation => ChatViewer != null;

        private void Awake()
        {
            MessageBoard = ScriptableObject.CreateInstance<AIChatMessageBoard>();
            var authentication = EchoApp.GetSharedSystem<AuthenticationSystem>();
            authentication.OnAuthSuccess += _ => MessageBoard.EnableExport(authentication.currentUser, new ChatExporter());
            authentication.LoggedOut += MessageBoard.DisableExport;
            EchoExplore.ExploreStateChanged += OnExploreStateChanged;
            EchoExplore.multiplayer.JoinedRoom += OnJoinedRoom;
            EchoExplore.multiplayer.LeftRoom += MessageBoard.DisableSynchronization;
        }

        /// <summary>
        /// In a team session the chat is shared with the other players of the room.
        /// </summary>
        private void OnJoinedRoom()
        {
            if (EchoApp.ShouldSynchronizeClients())
            {
                MessageBoard.EnableSynchronization(new ChatSynchronizer());
            }
        }

        /// <summary>
        /// When a scenario starts, the player is the board's input user; when it stops, its
        /// conversations are exported and the board is cleaned for the next one.
        /// </summary>
        private void OnExploreStateChanged(ExploreState state)
        {
            // From a scenario's start the panel posts the player's lines as the board's input user.
            if (state == ExploreState.PLAYING_SCENARIO && ChatViewer != null && ChatViewer.InputUser != PlayerChatUser)
            {
                MessageBoard.AddUser(PlayerChatUser);
                ChatViewer.SetInputUser(PlayerChatUser);
            }

            if (state != ExploreState.STOPPED_SCENARIO)
            {
                return;
            }

            if (EchoApp.GetSharedSystem<AuthenticationSystem>().IsLoggedIn)
            {
                MessageBoard.ExportChatMessages(EchoApp.GetCurrentSessionId());
            }
            MessageBoard.Clean();
        }
    }
}
