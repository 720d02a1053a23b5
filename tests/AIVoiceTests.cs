/*
 * Drives the explore scene's AI character through voice and chat: push-to-talk, spoken and generic
 * replies, the daily limit, assistant setup, streamed completions turned into speech, the lobby's
 * debug character, the VR panel, click-to-move and configuration lookup. Most tests start with
 * Play, act through the scene's input or the helpers here, then step EngineLoop until chat lines,
 * clips or character state reach the expected values. PlayStarted is the entry point for tests
 * that first call StartApp with altered seed data, and StartDebugCharacter sets up the debug
 * character's conversation before returning the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Echo.AI;
using Newtonsoft.Json.Linq;
using OpenAI;
using OpenAI.Assistants;
using OpenAI.Chat;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Xunit;

namespace Echo.Tests
{
    public class AIVoiceTests : EngineTest
    {
        private const string Question = "Where is the valve? It is next to the door.";

        /// <summary>
        /// Chat lines with their rich-text tags removed, so a tagged line compares as plain "Sam:
        /// ...".
        /// </summary>
        private static string[] Lines(ExploreScene scene) => scene.ChatLines.Select(line => Regex.Replace(line, "<[^>]+>", "")).ToArray();

        /// <summary>
        /// An exchange counts as over only when the character is no longer busy and the input
        /// accepts text again; checking either one alone could pass partway through a reply.
        /// </summary>
        private static bool ExchangeDone(ExploreScene scene) => !scene.Character.IsBusy && scene.Input.interactable;

        /// <summary>The player clicks beside the panel, then holds the push-to-talk key while saying the text.</summary>
        internal static void Say(ExploreScene scene, string text)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            // The text the recording will carry as what was said.
            Microphone.SpokenText = text;
            scene.RecordAction.Press();
            // Three steps with the key held give the recording frames to capture before release.
            EngineLoop.Step(3);
            scene.RecordAction.Release();
            EngineLoop.Step();
        }

        [Fact]
        public void A4_PushToTalkQuestionIsRecognisedAndAnswered()
        {
            ExploreScene scene = Play();

            Say(scene, Question);

            // Two lines: the player's recognised question and Sam's reply, which repeats it.
            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Length == 2 && ExchangeDone(scene), 20f));
            Assert.Equal(new[] { "Demo Trainer: " + Question, "Sam: " + Question }, Lines(scene));
            // The clip playing is the second sentence alone, since the reply is voiced sentence by
            // sentence.
            Assert.Equal("It is next to the door.", scene.Character.LocalAudioSource.PlayingClip.SourceText);
        }

        [Fact]
        public void A4_SpokenQuestionAfterATypedOneIsAnswered()
        {
            ExploreScene scene = Play();
            scene.Type("Hello Sam.");
            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Length == 2 && ExchangeDone(scene), 20f));
            // Extra steps let the first exchange settle before the player speaks.
            EngineLoop.Step(2);

            Say(scene, Question);

            // Four lines, two per exchange; index 3 is Sam's answer to the spoken question.
            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Length == 4 && ExchangeDone(scene), 20f));
            Assert.Equal("Sam: " + Question, Lines(scene)[3]);
        }

        [Fact]
        public void A4_RecordButtonWithoutAMicrophoneSendsNothing()
        {
            ExploreScene scene = Play();
            Say(scene, Question);
            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Length == 2 && ExchangeDone(scene), 20f));
            // With the device list emptied, holding and releasing the record button must add no
            // lines.
            Microphone.devices = new string[0];

            scene.Viewer.OnVoiceInputRecordButtonHeld();
            EngineLoop.Step(3);
            scene.Viewer.OnVoiceInputRecordButtonReleased();

            // Three seconds for anything sent to show; the count has to stay at 2.
            EngineLoop.RunFor(3f);
            Assert.Equal(2, Lines(scene).Length);
        }

        [Fact]
        public void A5_WalkingAwayWhileRecordingFreesTheInput()
        {
            ExploreScene scene = Play(speechRecognizer: false);
            Microphone.SpokenText = Question;
            scene.RecordAction.Press();
            EngineLoop.Step(3);
            // The input is locked while the key is held.
            Assert.False(scene.Input.interactable);
            System.IO.TextWriter console = Console.Out;
            var log = new System.IO.StringWriter();
            // Console output is captured so the test can check that walking away logs no error.
            Console.SetOut(log);

            try
            {
                // Ten units away the conversation must end and the input must be freed while the
                // key is still held.
                scene.PlayerObject.transform.position = new Vector3(0, 0, -10);
                Assert.True(EngineLoop.RunUntil(() => scene.Character.State == AICharacterState.IDLE && scene.Input.interactable, 10f, realTime: true));
                // Releasing the key after leaving must neither send the recording nor log an
                // error.
                scene.RecordAction.Release();
                EngineLoop.Step(3);
            }
            finally
            {
                // Restored in finally, so a failed assert does not leave later output going to the
                // string writer.
                Console.SetOut(console);
            }
            // The placeholder is back to its idle prompt.
            Assert.Equal("Ask a question", scene.Input.placeholder.GetComponent<TMPro.TMP_Text>().text);
            Assert.DoesNotContain("Error:", log.ToString());
        }

        [Fact]
        public void A5_RecordingIsExchangedSpeechToSpeechWithoutARecognizer()
        {
            ExploreScene scene = Play(speechRecognizer: false);

            Say(scene, Question);

            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Length == 2 && ExchangeDone(scene), 20f));
            // With no recognizer the same two lines must appear, the question text coming back
            // from the speech exchange.
            Assert.Equal(new[] { "Demo Trainer: " + Question, "Sam: " + Question }, Lines(scene));
        }

        [Fact]
        public void A6_SlowReplyGetsTheLateReactionLineFirst()
        {
            ExploreScene scene = Play();
            // Every reply is held back six seconds, which the test expects to bring the
            // late-reaction line first.
            OpenAIService.ResponseDelay = TimeSpan.FromSeconds(6);

            scene.Type(Question);

            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Contains("Sam: Let me think."), 10f, realTime: true));
            Assert.Equal("Let me think.", scene.Character.LocalAudioSource.PlayingClip.SourceText);
            // The real answer follows and ends up as the last line.
            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Last() == "Sam: " + Question && ExchangeDone(scene), 20f, realTime: true));
        }

        [Fact]
        public void A7_DailyLimitIsToldAndStopsTheExchange()
        {
            JObject data = Echo.Backend.BackendServer.LoadSeed();
            // A limit of 1 lets the first question through and makes the next one hit the limit.
            data["dailyAIInteractionLimit"] = 1;
            StartApp(EchoAppType.EXPLORE, data);
            ExploreScene scene = PlayStarted();
            scene.Type("Hello Sam.");
            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Length == 2 && ExchangeDone(scene), 20f));
            // The limit flag is set after the first exchange, within 5 seconds.
            Assert.True(EngineLoop.RunUntil(() => EchoApp.GetHasReachedDailyAIInteractionLimit(), 5f));

            scene.Type("One more question.");

            // Five lines: two from the first exchange, the player's second question, then Sam's
            // two limit lines.
            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Length == 5 && scene.Input.interactable, 20f, realTime: true));
            Assert.Equal("Sam: We talked enough for today.", Lines(scene)[3]);
            // The second limit line gives the remaining wait in hours, minutes and seconds.
            Assert.Matches(@"^Sam: We can talk again in \d+h \d+m \d+s\.$", Lines(scene)[4]);
            Assert.Equal("We talked enough for today.", scene.Character.LocalAudioSource.PlayingClip.SourceText);
        }

        /// <summary>Play, for an app that is already started.</summary>
        private ExploreScene PlayStarted()
        {
            UserInOrganization user = SignIn();
            // Loads the signed-in user's organisation data, then picks the first loaded scenario.
            Load(EchoApp.GetSharedSystem<Echo.Platform.Systems.ContentSystem>().DownloadOrganisationData(user));
            EchoExplore.scenario.SelectedScenario = EchoExplore.scenario.GetLoadedScenarios()[0];
            EchoExplore.state.SessionType = ExploreSessionType.INDIVIDUAL;
            // Created before the state changes, so the scene is in place when the scenario
            // finishes loading and the character appears.
            var scene = new ExploreScene(EchoExplore.aiChat);
            EngineLoop.Step();
            EchoExplore.state.ChangeState(ExploreState.FINISHED_LOADING_SCENARIO);
            // The character must exist and have finished initialising before play begins.
            Assert.True(EngineLoop.RunUntil(() => scene.Character != null && !scene.Character.IsInitializing, 10f));
            EchoExplore.state.ChangeState(ExploreState.PLAYING_SCENARIO);
            // Starting play must put the character in conversation within 2 seconds.
            Assert.True(EngineLoop.RunUntil(() => scene.Character.State == AICharacterState.IN_CONVERSATION, 2f));
            return scene;
        }

        [Fact]
        public void A8_UnrecognisedSpeechGetsTheTimeoutLine()
        {
            ExploreScene scene = Play();

            // The test expects text made only of digits to go unrecognised and get the timeout
            // line.
            Say(scene, "123");

            Assert.True(EngineLoop.RunUntil(() => scene.Character.LocalAudioSource.isPlaying, 5f));
            Assert.Equal("Sorry, I lost you.", scene.Character.LocalAudioSource.PlayingClip.SourceText);
            Assert.True(EngineLoop.RunUntil(() => scene.Input.interactable, 10f, realTime: true));
            // No chat lines at all: the unrecognised speech is not posted.
            Assert.Empty(Lines(scene));
        }

        [Fact]
        public void A9_GenericLinesArePreloadedInTheCharactersVoice()
        {
            ExploreScene scene = Play();
            AudioSource voice = scene.Character.LocalAudioSource;

            // Each generic type is requested in turn, and two steps later its line must already be
            // playing, without waiting for a reply.
            foreach ((GenericAIResponseType type, string text) in new[] { (GenericAIResponseType.LATE_REACTION, "Let me think."), (GenericAIResponseType.INTERACTION_LIMIT_REACHED, "We talked enough for today.") })
            {
                // The task is discarded; only the audio it starts is checked.
                _ = scene.Character.RequestGenericResponseAsync(type);
                EngineLoop.Step(2);
                Assert.Equal(text, voice.PlayingClip.SourceText);
            }
        }

        [Fact]
        public void A13_AssistantIsInstructedAsTheCharacterAndReusedWhenKnown()
        {
            ExploreScene scene = Play();
            string instructions = scene.Character.AssistantData.Instructions;

            // The name joins the organisation, scenario and character identifiers with
            // underscores.
            Assert.Equal("demo-organisation_Valve check_sam", scene.Character.AssistantData.Name);
            // The instructions quote the seed's backstory, personality values, action list and
            // scenario name.
            Assert.Contains("Your backstory is as follows (en): \"Sam has worked in the warehouse for ten years.\"", instructions);
            Assert.Contains("openness 5", instructions);
            Assert.Contains("Actions you can perform: point, highlight, explain.", instructions);
            Assert.Contains("The name of this scenario is Valve check.", instructions);
        }

        [Fact]
        public void A13_KnownAssistantIsNotMadeAgain()
        {
            JObject data = Echo.Backend.BackendServer.LoadSeed();
            // An assistant is created first and recorded in the seed for character sam, so the app
            // has a known assistant to find.
            AssistantResponse known = new OpenAIClient().AssistantsEndpoint.CreateAssistantAsync(new CreateAssistantRequest("gpt-4o", "known")).Result;
            data["aiAssistants"] = new JArray(new JObject { ["characterIdentifier"] = "sam", ["assistantId"] = known.Id });
            StartApp(EchoAppType.EXPLORE, data);

            ExploreScene scene = PlayStarted();

            // The character ends up with the known assistant's ID rather than a new one.
            Assert.Equal(known.Id, scene.Character.AssistantData.Id);
        }

        [Fact]
        public void A14_ChatCompletionIsSpokenSentenceBySentence()
        {
            StartApp(EchoAppType.EXPLORE);
            Load(EchoApp.GetSharedSystem<Echo.Platform.Systems.ContentSystem>().DownloadOrganisationData(SignIn()));
            var binder = new ChatToSpeechBinder(null, EchoExplore.ai, "voice-sam");
            var texts = new List<string>();
            var clips = new List<string>();
            // Partial texts hold the reply received so far, while each clip holds one sentence.
            binder.PartialTextReceived += texts.Add;
            binder.PartialAudioReceived += clip => clips.Add(clip.SourceText);

            // The last part has no end mark.
            Task speech = binder.StreamChatCompletionAsync(new ChatRequest(new[] { new Message(Role.User, "First sentence. Second one! Third") }), CancellationToken.None);

            Assert.True(EngineLoop.RunUntil(() => speech.IsCompleted, 10f));
            // The texts grow, each one carrying everything received up to that point.
            Assert.Equal(new[] { "First sentence.", "First sentence. Second one!", "First sentence. Second one! Third" }, texts);
            // The clips split after "." and "!", and the unterminated "Third" is still voiced once
            // the stream ends.
            Assert.Equal(new[] { "First sentence.", "Second one!", "Third" }, clips);
        }

        /// <summary>The lobby's debug character, its conversation set up.</summary>
        private ExploreScene StartDebugCharacter(string key = "demo-chat-feature-key")
        {
            StartApp(EchoAppType.EXPLORE);
            var scene = new ExploreScene(EchoExplore.aiChat);
            GameObject debug = NewObject("Debug");
            // The key and the message board are set on the debug character before it is activated.
            var character = Add<DebugAICharacter>(debug, "_aiChatKey", key, "_messageBoard", EchoExplore.aiChat.MessageBoard);
            debug.SetActive(true);
            EngineLoop.Step(2);

            character.StartConversation();
            // StartingConversation turns false once the start has finished, whether it succeeded
            // or not, as the rejected-key test relies on.
            Assert.True(EngineLoop.RunUntil(() => !character.StartingConversation, 10f));
            return scene;
        }

        [Fact]
        public void A17_DebugCharacterChatsThroughItsThread()
        {
            ExploreScene scene = StartDebugCharacter();
            // The JSON between bars asks for a point action on Echo Logo; the reply repeats it, so
            // the character both says the text and performs the action.
            scene.Type("Look here. |{\"action\": \"point\", \"objectName\": \"Echo Logo\"}|");

            Assert.True(EngineLoop.RunUntil(() => Lines(scene).LastOrDefault() == "Debuggy: Performed action: point on Echo Logo", 60f));
            Assert.Contains("Debuggy: Look here.", Lines(scene));
            // The thread creation is posted under the player's name.
            Assert.Contains("Explorer: Created thread", Lines(scene));
        }

        [Fact]
        public void A17_DebugCharacterWithARejectedKeyCanBeStartedAgain()
        {
            StartDebugCharacter("rejected-key");

            // A rejected key leaves the character out of conversation, so it can be started again.
            Assert.False(UnityEngine.Object.FindObjectsByType<DebugAICharacter>(FindObjectsSortMode.None)[0].IsInConversation);
        }

        [Fact]
        public void A17_DebugCharacterAnswersAgainAfterAScenarioLoadAndLeavingTheRoom()
        {
            ExploreScene scene = StartDebugCharacter();
            EngineLoop.Step(2);
            // The player's chat name is Explorer before the scenario load.
            Assert.Equal("Explorer", scene.Viewer.InputUser.userName);

            // A scenario load followed by joining and leaving an offline room is the sequence
            // after which the character must still answer.
            EchoExplore.multiplayer.RequestScenarioLoad(new Echo.Networking.ScenarioLoadInfo());
            Photon.Pun.PhotonNetwork.OfflineMode = true;
            Photon.Pun.PhotonNetwork.CreateRoom("Session");
            EngineLoop.Step();
            Photon.Pun.PhotonNetwork.LeaveRoom();
            EngineLoop.Step();
            Assert.True(EngineLoop.RunUntil(() => Lines(scene).Contains("Explorer: Created thread"), 10f));

            scene.Type("Still there?");
            // The reply repeats the new question.
            Assert.True(EngineLoop.RunUntil(() => Lines(scene).LastOrDefault() == "Debuggy: Still there?", 30f));
        }

        [Fact]
        public void A18_VRChatPanelStandsBesideTheCharacterFacingThePlayer()
        {
            // VR mode is set before Play so the panel is placed for VR.
            EchoExplore.CurrentExploreMode = ExploreMode.VR;
            ExploreScene scene = Play();
            Transform head = scene.Character.HeadTransform;
            Transform panel = scene.Viewer.transform;

            // The panel starts 0.75 units to the right of the head.
            Assert.Equal(head.position + head.right * 0.75f, panel.position);
            scene.PlayerObject.transform.position = new Vector3(-3, 0, 0);
            EngineLoop.Step(3);
            Vector3 toPlayer = scene.Player.EyesTransform.position - panel.position;
            // After the player moves to x = -3, both the panel's back and the direction to the
            // player's eyes are flattened onto the ground plane and must be within 1 degree of
            // each other.
            Assert.True(Vector3.Angle(Vector3.Scale(-panel.forward, new Vector3(1, 0, 1)), Vector3.Scale(toPlayer, new Vector3(1, 0, 1))) < 1f);
        }

        [Fact]
        public void B4_CharacterWalksToAClickedPointLookingAhead()
        {
            NavMesh.AddWalkableArea(Vector3.zero, new Vector3(20, 1, 20));
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.size = new Vector3(20, 0.1f, 20);
            var camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            // The camera looks straight down from 10 units up, so a screen point maps onto the
            // ground directly below it.
            camera.transform.SetPositionAndRotation(new Vector3(0, 10, 0), Quaternion.Euler(90, 0, 0));
            GameObject character = NewObject("Character");
            var agent = character.AddComponent<NavMeshAgent>();
            Add<AICharacterClickToMove>(character, "useClickToMove", true);
            GameObject skin = NewObject("Skin", character.transform);
            skin.SetActive(true);
            var animator = skin.AddComponent<Animator>();
            // A LeftEye child at 1.7 units sets the eye height, and the look target is expected at
            // that height.
            NewObject("LeftEye", skin.transform).transform.localPosition = new Vector3(0, 1.7f, 0);
            var eyes = skin.AddComponent<CrazyMinnow.SALSA.Eyes>();
            skin.AddComponent<AICharacterLocomotion>();
            character.SetActive(true);
            EngineLoop.Step(2);

            // The mouse is over the ground at (4, 0, 0); a press followed by a release makes the
            // click.
            Mouse.current.position.SetValue(camera.WorldToScreenPoint(new Vector3(4, 0, 0)));
            Mouse.current.leftButton.Press();
            EngineLoop.Step();
            Mouse.current.leftButton.Release();
            // Ten steps for the click to set the destination and the animator's Move flag.
            EngineLoop.Step(10);

            // Destination x is checked to 1 decimal place and the eye target's height to 2.
            Assert.Equal(4f, agent.destination.x, 1);
            Assert.True(animator.GetBool(Animator.StringToHash("Move")));
            Assert.Equal(1.7f, eyes.lookTarget.position.y, 2);
            Assert.True(EngineLoop.RunUntil(() => agent.remainingDistance <= agent.stoppingDistance, 10f));
        }

        [Fact]
        public void B5_CharacterSetFindsTheFirstConfigurationOfAType()
        {
            var set = ScriptableObject.CreateInstance<AICharacterSet>();
            // Both configurations share a type, so the lookup must return the first.
            EngineLoop.SetSerializedField(set, "_configurations", new[]
            {
                new AICharacterConfiguration { type = AICharacterType.Male_Casual_0103, displayName = "Casual man" },
                new AICharacterConfiguration { type = AICharacterType.Male_Casual_0103, displayName = "Second" },
            });

            Assert.Equal("Casual man", set.GetConfiguration(AICharacterType.Male_Casual_0103).displayName);
            // For a type not in the set, TryGetConfiguration returns false and leaves a
            // configuration with no display name; GetConfiguration also returns one with a null
            // name.
            Assert.False(set.TryGetConfiguration(AICharacterType.Female_Casual_0185, out AICharacterConfiguration missing));
            Assert.Null(missing.displayName);
            Assert.Null(set.GetConfiguration(AICharacterType.Female_Casual_0185).displayName);
        }
    }
}
