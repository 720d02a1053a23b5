/*
 * Exercises the Explore AI chat: the message board, the viewer panel with its input field, the
 * ChatUser type and the conversation helpers. OpenChat starts the Explore app, wraps aiChat in an
 * ExploreScene and registers the AI user Sam on the board. After one frame it points the viewer at
 * Sam. Tests that use _scene or _board must call OpenChat first, because they are set only there.
 * The A3 and A8 tests start from Play() instead and drive the character through a long reply delay
 * and through recording.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.AI;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace Echo.Tests
{
    public class ChatTests : EngineTest
    {
        private ExploreScene _scene;
        private AIChatMessageBoard _board;
        private readonly ChatUser _sam = ChatUser.AI("Sam");

        private void OpenChat()
        {
            StartApp(EchoAppType.EXPLORE);
            _scene = new ExploreScene(EchoExplore.aiChat);
            _board = EchoExplore.aiChat.MessageBoard;
            _board.AddUser(_sam);
            EngineLoop.Step();
            _scene.Viewer.SetAIUser(_sam);
        }

        /// <summary>
        /// Rendered lines carry rich-text tags, so every &lt;...&gt; span is removed first. For
        /// example, "&lt;b&gt;Sam&lt;/b&gt;: hi" becomes "Sam: hi".
        /// </summary>
        private string LastLine => System.Text.RegularExpressions.Regex.Replace(_scene.ChatLines.Last(), "<[^>]+>", "");

        /// <summary>
        /// Reads the placeholder text, which SetInputHint changes.
        /// </summary>
        private string Hint => _scene.Input.placeholder.GetComponent<TMP_Text>().text;

        [Fact]
        public void A10_ChatPanelFadesShowsLoadingStreamsAndKeepsHistory()
        {
            OpenChat();
            var group = _scene.Viewer.GetComponent<CanvasGroup>();

            // Open is called a second time 0.1 s into the fade. The panel must still end opened at
            // alpha 1 within a further 0.3 s.
            _scene.Viewer.Open();
            EngineLoop.RunFor(0.1f);
            _scene.Viewer.Open();
            EngineLoop.RunFor(0.3f);
            Assert.Equal((true, 1f), (_scene.Viewer.IsOpened, group.alpha));

            // LoadMessage shows an empty "Sam: " line, and 0.25 s later a loading dot appears
            // after it.
            _board.LoadMessage(_sam);
            Assert.Equal("Sam: ", LastLine);
            EngineLoop.RunFor(0.25f);
            Assert.Equal("Sam: .", LastLine);
            // The partial text replaces the dots. The end message completes it, and
            // CompleteMessagePromiseIfPossible leaves one finished line with no pending partial
            // text.
            _board.PostPartialMessageAsAI(_sam, "The valve");
            EngineLoop.RunFor(0.2f);
            Assert.Equal("Sam: The valve", LastLine);
            _board.PostPartialMessageEndAsAI(_sam, "The valve is by the door.");
            EngineLoop.RunFor(0.2f);
            _board.CompleteMessagePromiseIfPossible();
            Assert.Equal(new[] { "Sam: The valve is by the door." }, _scene.ChatLines.Select(l => System.Text.RegularExpressions.Regex.Replace(l, "<[^>]+>", "")));
            Assert.False(_board.HasPendingPartialText);

            // Switching the viewer to another AI shows only that AI's empty history. Switching
            // back restores Sam's line, so history is kept for each AI user.
            _scene.Viewer.SetAIUser(ChatUser.AI("Alex"));
            EngineLoop.Step();
            Assert.Empty(_scene.ChatLines);
            _scene.Viewer.SetAIUser(_sam);
            EngineLoop.Step();
            Assert.Equal("Sam: The valve is by the door.", LastLine);

            // Closing fades the panel out and then deactivates its GameObject.
            _scene.Viewer.Close();
            EngineLoop.RunFor(0.3f);
            Assert.False(_scene.Viewer.gameObject.activeSelf);
        }

        [Fact]
        public void A10_InputHintsAndTabFocus()
        {
            OpenChat();
            _scene.Viewer.Open();

            _scene.Viewer.SetInputHint(AIChatInputHint.RECORDING);
            Assert.Equal(("Listening...", FontStyles.Italic), (Hint, _scene.Input.placeholder.GetComponent<TMP_Text>().fontStyle));
            _scene.Viewer.SetInputHint(AIChatInputHint.EMPTY);
            Assert.Equal("", Hint);

            // Holding Tab for three frames focuses the input. After release, a second press clears
            // the selection, so Tab toggles focus.
            Keyboard.current.tabKey.Press();
            EngineLoop.Step(3);
            Assert.True(_scene.Viewer.HasFocusedInputField);
            Keyboard.current.tabKey.Release();
            EngineLoop.Step();
            Keyboard.current.tabKey.Press();
            EngineLoop.Step();
            Assert.Null(EventSystem.current.currentSelectedGameObject);
        }

        [Fact]
        public void A3_WalkingAwayFromAPendingReplyFreesTheInputWithoutAFault()
        {
            ExploreScene scene = Play();
            // A 60 s reply delay keeps the AI request pending while the player walks away to z =
            // -10. Within 20 s the character must return to IDLE and the input must become
            // interactable.
            OpenAI.OpenAIService.ResponseDelay = System.TimeSpan.FromSeconds(60);
            scene.Type("Are you there?");
            // Console output is captured so the test can check that no "Exception occurred" line
            // was logged. The finally block restores the original writer even if the wait fails.
            System.IO.TextWriter console = System.Console.Out;
            var log = new System.IO.StringWriter();
            System.Console.SetOut(log);

            try
            {
                scene.PlayerObject.transform.position = new Vector3(0, 0, -10);
                Assert.True(EngineLoop.RunUntil(() => scene.Character.State == AICharacterState.IDLE && scene.Input.interactable, 20f));
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.DoesNotContain("Exception occurred", log.ToString());
        }

        [Fact]
        public void A8_CancelledExchangeFreesTheInputWhenTheCharacterStaysBusy()
        {
            ExploreScene scene = Play();
            EventSystem.current.SetSelectedGameObject(null);
            // Records the spoken text "123" and posts a partial AI reply while recording is still
            // on, so the character is mid-reply when the record action is released. The input must
            // still become interactable within 20 s.
            Microphone.SpokenText = "123";
            scene.RecordAction.Press();
            EngineLoop.Step(3);
            EchoExplore.aiChat.MessageBoard.PostPartialMessageAsAI(scene.Viewer.AIUser, "Well");
            scene.RecordAction.Release();

            Assert.True(EngineLoop.RunUntil(() => scene.Input.interactable, 20f));
        }

        /// <summary>
        /// Logs each synchronizer call as a string, so the test can check which board actions are
        /// handed on and in what order.
        /// </summary>
        private sealed class RecordingSynchronizer : IChatSynchronizer
        {
            public readonly List<string> Sent = new();

            public void Initialize(IChatMessageBoard board) => Sent.Add("init");
            public void DeInitialize() => Sent.Add("deinit");
            public void LoadMessage(ChatUser ai, ChatUser player) => Sent.Add("load " + ai.userName);
            public void CancelMessageLoad(ChatUser ai) => Sent.Add("cancel " + ai.userName);
            public void PostMessage(ChatUser from, ChatUser to, string message) => Sent.Add($"{from.userName}>{to.userName}: {message}");
        }

        [Fact]
        public void A11_BoardRoutesInputKeepsUsersAndHistoryAndHandsOnToSync()
        {
            OpenChat();
            var typed = new List<string>();
            _board.TextAddedFromUserInput += typed.Add;
            var sync = new RecordingSynchronizer();
            _board.EnableSynchronization(sync);
            ChatUser player = EchoExplore.aiChat.PlayerChatUser;
            _scene.Viewer.SetInputUser(player);

            // "Hello Sam" is sent twice, through the input field and through PostMessageAsPlayer.
            // It is nevertheless expected once each in TextAddedFromUserInput, in Sam's history
            // and in the synchronizer.
            _scene.Type("Hello Sam");
            _board.PostMessageAsPlayer(player, "Hello Sam");
            // With synchronize: false the message stays out of sync.Sent. A null recipient only
            // shows the line, and a message to Alex is not shown while the viewer is on Sam.
            _board.PostMessage(_sam, player, "Hi there", synchronize: false);
            _board.PostMessage(_sam, null, "Only shown");
            _board.PostMessage(player, ChatUser.AI("Alex"), "Hi Alex", synchronize: false);
            Assert.DoesNotContain(_scene.ChatLines, line => line.EndsWith("Hi Alex"));
            _board.LoadMessage(_sam);

            Assert.Equal(new[] { "Hello Sam" }, typed);
            Assert.Equal(new[] { "Hello Sam", "Hi there" }, _board.GetAIMessages(_sam).Select(m => m.text));
            // The synchronizer gets init when enabled, the single player message and the load
            // request. The unsynchronized posts and "Only shown" never reach it.
            Assert.Equal(new[] { "init", "Player>Sam: Hello Sam", "load Sam" }, sync.Sent);
            Assert.Equal(new[] { "Sam" }, _board.GetUsers(ChatUserType.AI).Select(u => u.userName));
            // Users are removed by name. DisableSynchronization calls the synchronizer's
            // DeInitialize.
            _board.RemoveUser("Sam");
            Assert.Empty(_board.GetUsers(ChatUserType.AI));
            _board.DisableSynchronization();
            Assert.Equal("deinit", sync.Sent.Last());
        }

        [Fact]
        public void A12_ChatUserTravelsAsJsonAndIsKnownByName()
        {
            ChatUser sam = ChatUser.AI("Sam");

            // userType is written as its number (AI is 1), reads back as an equal user, and is
            // also accepted as the enum name in string form. A Player named Sam hashes like the AI
            // Sam, so the user type does not enter the hash.
            string json = JsonConvert.SerializeObject(sam, ChatUser.JsonConverter);
            ChatUser back = JsonConvert.DeserializeObject<ChatUser>(json, ChatUser.JsonConverter);

            Assert.Contains("\"userType\":1", json);
            Assert.Equal((sam.userName, sam.textColor, ChatUserType.AI), (back.userName, back.textColor, back.userType));
            Assert.True(back == sam);
            Assert.Equal(sam.GetHashCode(), ChatUser.Player("Sam").GetHashCode());
            ChatUser named = JsonConvert.DeserializeObject<ChatUser>(json.Replace("\"userType\":1", "\"userType\":\"PLAYER\""), ChatUser.JsonConverter);
            Assert.Equal(ChatUserType.PLAYER, named.userType);
        }

        [Fact]
        public void A15_ConversationHelpersSplitSentencesActionsAndAudio()
        {
            string text = null;
            // A null text is replaced by the fallback.
            ConversationUtility.EnsureValidText(ref text, "fallback");
            Assert.Equal("fallback", text);
            // The action JSON between the | marks and the newline before it are removed, leaving
            // "Sure.".
            string reply = "Sure.\n|{\"action\": \"point\", \"objectName\": \"Valve 2.0\"}|";
            ConversationUtility.RemoveActionFromTextIfNecessary(ref reply);
            Assert.Equal("Sure.", reply);

            // Index 12 is the closing quote after "done.", so a period inside quotes ends the
            // sentence at the quote. The decimal point in 3.5 does not count as a sentence end.
            Assert.Equal(12, new System.Text.StringBuilder("It is \"done.\" Then 3.5 more").LastIndexOfAnyEndOfSentence());
            Assert.False(new System.Text.StringBuilder("no end here").ContainsEndOfSentence());
            // A known voice id maps to Echo, and any unknown id falls back to Fable.
            Assert.Equal(OpenAI.Voice.Echo, ConversationUtility.GetSpeechVoiceFromElevenLabsVoiceId("gUABw7pXQjhjt0kNFBTF"));
            Assert.Equal(OpenAI.Voice.Fable, ConversationUtility.GetSpeechVoiceFromElevenLabsVoiceId("unknown"));

            AudioClip combined = ConversationUtility.CombineAudio(new List<AudioClip> { AudioClip.FromText("a", "one two", 1000), AudioClip.FromText("b", "three", 1000) });
            Assert.Equal(1500, combined.samples);
        }
    }
}
