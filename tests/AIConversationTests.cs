/*
 * Checks the AI character Sam from spawn to shutdown. It covers his setup and voice, and how
 * conversations open and close with the player's distance and facing. It also covers typed
 * questions and their spoken answers, timeouts, stored transcripts, leaving a network room, and
 * lip sync. Most tests start the scene with Play. Some pass Play a callback that changes the
 * scenario, spawn points or prefab. They then advance virtual time with RunUntil, RunFor or Step
 * and assert on the scene.
 */
using System.Linq;
using Echo.AI;
using Echo.Platform.Systems;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class AIConversationTests : EngineTest
    {
        [Fact]
        public void A1_SpawnedCharacterIsSetUpWithAssistantVoiceAndChat()
        {
            ExploreScene scene = Play();
            AILocalCharacterComponent sam = scene.Character;

            // Sam stands at (0,0,2), the position the facing and distance steps below rely on.
            Assert.Equal(new Vector3(0, 0, 2), sam.transform.position);
            Assert.Equal(("Sam", "voice-sam", "en"), (sam.SessionData.characterName, sam.SessionData.voiceId, sam.SessionData.language));
            Assert.True(sam.SessionData.IsValid());
            Assert.Contains("Your name is Sam.", sam.AssistantData.Instructions);
            // The voice plays from a source parented to the head transform.
            Assert.Same(sam.HeadTransform, sam.LocalAudioSource.transform.parent);
            // Exactly one AI user, Sam, is registered on the chat board.
            Assert.Single(EchoExplore.aiChat.MessageBoard.GetUsers(ChatUserType.AI), user => user.userName == "Sam");
        }

        [Fact]
        public void A2_ConversationFollowsNearnessAndGaze()
        {
            ExploreScene scene = Play();
            AILocalCharacterComponent sam = scene.Character;
            Assert.True(EngineLoop.RunUntil(() => sam.State == AICharacterState.IN_CONVERSATION, 2f));
            Assert.True(scene.Viewer.IsOpened);
            Assert.Equal("Sam", scene.Viewer.AIUser.userName);

            // Turning 180 degrees points the player's forward along -z, away from Sam's side, so
            // the conversation has to end and the panel has to close.
            scene.PlayerObject.transform.rotation = Quaternion.Euler(0, 180, 0);
            Assert.True(EngineLoop.RunUntil(() => sam.State == AICharacterState.IDLE, 2f));
            Assert.False(scene.Viewer.IsOpened);
            Assert.Null(scene.Viewer.AIUser);

            scene.PlayerObject.transform.rotation = Quaternion.identity;
            Assert.True(EngineLoop.RunUntil(() => sam.State == AICharacterState.IN_CONVERSATION, 2f));
            // (0,0,-10) is twelve units from Sam's spawn at (0,0,2), far enough that the
            // conversation ends while the player faces him.
            scene.PlayerObject.transform.position = new Vector3(0, 0, -10);
            Assert.True(EngineLoop.RunUntil(() => sam.State == AICharacterState.IDLE, 2f));
        }

        /// <summary>
        /// Bram is the second character component under AIRoot; this gives null until he has
        /// spawned.
        /// </summary>
        private static AILocalCharacterComponent Bram(ExploreScene scene) => scene.AIRoot.GetComponentsInChildren<AILocalCharacterComponent>().ElementAtOrDefault(1);

        [Fact]
        public void A2_TurningToAnotherCharacterMidReplyKeepsThePanelOnHim()
        {
            ExploreScene scene = Play(s =>
            {
                // A second character with another voice and language, so the scenario now spawns
                // two characters.
                EchoExplore.scenario.SelectedScenario.scenarioContent.aiCharacters.Add(new Echo.Scenario.AICharacterData
                    { characterIdentifier = "bram", characterContent = { name = "Bram", voiceIdentifier = "voice-alex", language = "nl" } });
                Transform second = new GameObject("SpawnPoint2").transform;
                second.position = new Vector3(2, 0, 2);
                // Two spawn points: the scene's own "SpawnPoint" and a new one at (2,0,2), which
                // puts Bram on the player's diagonal.
                EngineLoop.SetSerializedField(s.Spawner, "_spawnPoints", new[] { s.AIRoot.transform.Find("SpawnPoint"), second });
            });
            // Bram has to exist and finish initializing before the test asks Sam anything.
            Assert.True(EngineLoop.RunUntil(() => Bram(scene) != null && !Bram(scene).IsInitializing, 10f));
            scene.Type("Tell me about the valve. It is next to the door.");
            Assert.True(EngineLoop.RunUntil(() => scene.Character.LocalAudioSource.isPlaying, 10f));

            // While Sam is still speaking, a 45-degree turn points the player's forward along the
            // +x,+z diagonal. From the origin, that is the direction of Bram's spawn at (2,0,2).
            scene.PlayerObject.transform.rotation = Quaternion.Euler(0, 45, 0);

            // Sam finishes his reply and goes idle, and the panel has passed to Bram, who is
            // already in conversation.
            Assert.True(EngineLoop.RunUntil(() => scene.Character.State == AICharacterState.IDLE && scene.Input.interactable, 20f));
            Assert.Equal(AICharacterState.IN_CONVERSATION, Bram(scene).State);
            Assert.Equal("Bram", scene.Viewer.AIUser?.userName);
            scene.Type("Hello Bram.");
            // The next typed line is answered by Bram, not Sam.
            Assert.True(EngineLoop.RunUntil(() => Plain(scene.ChatLines.Last()) == "Bram: Hello Bram.", 20f));
        }

        [Fact]
        public void A8_TimedOutQuestionLeavesTheCharacterFree()
        {
            ExploreScene scene = Play();
            // The reply is delayed by 60 s, longer than the waits below allow.
            OpenAI.OpenAIService.ResponseDelay = System.TimeSpan.FromSeconds(60);

            scene.Type("Are you there?");

            // The timeout produces the character's generic apology as a spoken clip.
            Assert.True(EngineLoop.RunUntil(() => scene.Character.LocalAudioSource.PlayingClip?.SourceText == "Sorry, I lost you.", 20f));
            Assert.True(EngineLoop.RunUntil(() => !scene.Character.IsBusy && scene.Input.interactable, 10f, realTime: true));
            // Turning away after the timeout still ends the conversation, so the character has not
            // stayed stuck in it.
            scene.PlayerObject.transform.rotation = Quaternion.Euler(0, 180, 0);
            Assert.True(EngineLoop.RunUntil(() => scene.Character.State == AICharacterState.IDLE, 2f));
        }

        [Fact]
        public void A1_AnyLanguageTurnsIntoItsLocaleAndSpeechTags()
        {
            // A bare language code becomes a full locale: "de" gives "de-DE" through both methods,
            // "nl" gives "nl-NL", "en" gives "en-US" and "fr" gives "fr-FR".
            Assert.Equal(("de-DE", "de-DE"), (LocalizationSystem.IdentifierFromISO639("de"), LocalizationSystem.IdentifierFromBCP47("de")));
            Assert.Equal(("nl-NL", "en-US", "fr-FR"), (LocalizationSystem.IdentifierFromBCP47("nl"), LocalizationSystem.IdentifierFromBCP47("en"), LocalizationSystem.IdentifierFromISO639("fr")));
        }

        [Fact]
        public void A3_TypedQuestionIsAnsweredOnThePanelAndSpoken()
        {
            ExploreScene scene = Play();
            AILocalCharacterComponent sam = scene.Character;
            Assert.True(EngineLoop.RunUntil(() => sam.State == AICharacterState.IN_CONVERSATION, 2f));
            const string question = "Where is the valve? It is next to the door.";

            scene.Type(question);

            Assert.True(EngineLoop.RunUntil(() => sam.LocalAudioSource.isPlaying, 10f));
            // The Talk flag is on while the answer plays, and it is checked off again once Sam is
            // free.
            Assert.True(scene.Character.GetComponentInChildren<Animator>().GetBool(Animator.StringToHash("Talk")));
            Assert.True(EngineLoop.RunUntil(() => !sam.IsBusy && scene.Input.interactable, 20f));
            // The panel holds two lines: the player's, under the name "Demo Trainer", and Sam's
            // answer, which repeats the question.
            Assert.Equal(new[] { "Demo Trainer: " + question, "Sam: " + question }, scene.ChatLines.Select(Plain));
            ChatUser samUser = EchoExplore.aiChat.MessageBoard.GetUsers(ChatUserType.AI)[0];
            Assert.Equal(new[] { question, question }, EchoExplore.aiChat.MessageBoard.GetAIMessages(samUser).Select(m => m.text));
            Assert.False(scene.Character.GetComponentInChildren<Animator>().GetBool(Animator.StringToHash("Talk")));
            // The input placeholder has returned to its prompt.
            Assert.Equal("Ask a question", scene.Input.placeholder.GetComponent<TMPro.TMP_Text>().text);
        }

        /// <summary>
        /// Removes rich-text tags, so "&lt;b&gt;Sam&lt;/b&gt;: Hi" gives "Sam: Hi".
        /// </summary>
        private static string Plain(string line) => System.Text.RegularExpressions.Regex.Replace(line, "<[^>]+>", "");

        [Fact]
        public void A19_ConversationsEndWhenTheScenarioStopsOrThePlayerLeavesTheRoom()
        {
            ExploreScene scene = Play();
            AILocalCharacterComponent sam = scene.Character;
            Assert.True(EngineLoop.RunUntil(() => sam.State == AICharacterState.IN_CONVERSATION, 2f));

            // Stopping the scenario is checked without running the loop, so the STOPPED state and
            // the closed panel must follow at once.
            EchoExplore.state.ChangeState(ExploreState.STOPPED_SCENARIO);

            Assert.Equal(AICharacterState.STOPPED, sam.State);
            Assert.False(scene.Viewer.IsOpened);
            // The transcript may be written later, so the test waits in real time and then expects
            // exactly one transcript.
            Assert.True(EngineLoop.RunUntil(() => Backend.Data["chatTranscripts"] != null, 5f, realTime: true));
            Assert.Single(Backend.Data["chatTranscripts"]);
        }

        [Fact]
        public void A19_LeavingTheRoomEndsTheConversationSoTheNextAnswerIsStoredOnce()
        {
            ExploreScene scene = Play();
            // An offline room is joined and then left, with frames stepped after each call so the
            // network callbacks run.
            Photon.Pun.PhotonNetwork.OfflineMode = true;
            Photon.Pun.PhotonNetwork.CreateRoom("Session");
            EngineLoop.Step();

            Photon.Pun.PhotonNetwork.LeaveRoom();
            EngineLoop.Step(2);

            // After leaving the room, the conversation has to open again on its own.
            Assert.True(EngineLoop.RunUntil(() => scene.Character.State == AICharacterState.IN_CONVERSATION && scene.Viewer.IsOpened, 2f));
            scene.Type("Hello again.");
            Assert.True(EngineLoop.RunUntil(() => !scene.Character.IsBusy && scene.Input.interactable && scene.ChatLines.Length == 2, 20f));
            ChatUser sam = EchoExplore.aiChat.MessageBoard.GetUsers(ChatUserType.AI)[0];
            // Two messages, the question and the answer, show that the answer was stored only
            // once.
            Assert.Equal(new[] { "Hello again.", "Hello again." }, EchoExplore.aiChat.MessageBoard.GetAIMessages(sam).Select(m => m.text));
        }

        [Fact]
        public void A11_ReplyEndIsKeptWithoutAPanel()
        {
            // A board with no scene or panel behind it.
            var board = ScriptableObject.CreateInstance<AIChatMessageBoard>();
            ChatUser sam = ChatUser.AI("Sam");

            board.PostPartialMessageEndAsAI(sam, "It is next to the door.");

            Assert.Equal("It is next to the door.", Assert.Single(board.GetAIMessages(sam)).text);
        }

        [Fact]
        public void A16_LipSyncFollowsTheVoiceWithItsSettings()
        {
            var settings = ScriptableObject.CreateInstance<AICharacterVoiceSettings>();
            // One voice setting for Sam's voice, with volume 0.8, which the audio source must take
            // on.
            EngineLoop.SetSerializedField(settings, "_voices", new[] { new AICharacterVoiceSettings.VoiceSetting { voiceIdentifier = "voice-sam", volume = 0.8f, speechBoost = 1f } });
            // The settings go into the prefab before play, so the spawned character starts with
            // them.
            ExploreScene scene = Play(s => EngineLoop.SetSerializedField(s.CharacterPrefab.GetComponent<AILocalAudioSynchronizer>(), "_settings", settings));
            AILocalCharacterComponent sam = scene.Character;
            var salsa = sam.GetComponentInChildren<CrazyMinnow.SALSA.Salsa>();

            Assert.True(salsa.useExternalAnalysis);
            Assert.Equal(0.8f, sam.LocalAudioSource.volume);
            Assert.True(sam.GetComponentInChildren<CrazyMinnow.SALSA.Eyes>().useAffinity);
            // With nothing playing, the external analysis reads zero.
            Assert.Equal(0f, salsa.getExternalAnalysis());

            // The task is discarded. Two frames are enough for the generic timeout reply to start
            // playing, and with it the analysis rises above 0.5.
            _ = sam.RequestGenericResponseAsync(GenericAIResponseType.TIMEOUT);
            EngineLoop.Step(2);
            float speaking = salsa.getExternalAnalysis();
            Assert.True(speaking > 0.5f, $"analysis {speaking}");
        }
    }
}
