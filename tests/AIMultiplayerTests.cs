/*
 * Exercises the AI character Sam in a Photon team room, where ownership of Sam's PhotonView
 * decides which client drives him. Each test calls PlayTogether first, which builds the scene with
 * this client as master and adds the remote player Alex with an avatar. The tests then move
 * ownership, type questions, raise events as the guide would or replay RPCs, and step the engine
 * loop until the expected chat lines, outlines, hints or audio appear. The fields are filled only
 * by PlayTogether, so a test must call it before touching _sam, _alex, _alexAvatar or _valve.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Echo.AI;
using Echo.Networking;
using Echo.Scenario;
using CrazyMinnow.SALSA;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AI;
using Xunit;

namespace Echo.Tests
{
    public class AIMultiplayerTests : EngineTest
    {
        /// <summary>
        /// Hashed once, so the Talk animator parameter can be polled without hashing the string on
        /// each read.
        /// </summary>
        private static readonly int Talk = Animator.StringToHash("Talk");

        private ExploreScene _scene;
        private AIMultiplayerCharacterComponent _sam;
        private Player _alex;
        private PlayerProxyBehaviour _alexAvatar;
        private InteractableComponent _valve;

        /// <summary>
        /// Looked up on every read, so asserts on Owner see the owner as it stands after each
        /// TransferOwnership.
        /// </summary>
        private PhotonView SamView => _sam.GetComponent<PhotonView>();

        /// <summary>
        /// The chat input's placeholder text, which the tests read as the hint shown to the player,
        /// for example "Thinking..." when a take-over is refused.
        /// </summary>
        private string Hint => _scene.Input.placeholder.GetComponent<TMPro.TMP_Text>().text;

        /// <summary>
        /// A team session in the guide's room: this client (the master) spawns Sam through Photon
        /// beside the valve, and Alex, another player, is in the room with his avatar.
        /// </summary>
        private void PlayTogether()
        {
            // A 20 by 20 walkable area around the origin gives the NavMeshAgent added to Sam's
            // prefab a surface to stand on.
            NavMesh.AddWalkableArea(Vector3.zero, new Vector2(20, 20));
            _scene = Play(s =>
            {
                // Set inside the setup callback, before the scene starts, so that the team session
                // is in force when the scene creates its character.
                EchoExplore.state.SessionType = ExploreSessionType.TEAM;
                s.NetworkedCharacterPrefab.gameObject.AddComponent<NavMeshAgent>();
                s.NetworkedCharacterPrefab.gameObject.AddComponent<AIMultiplayerActionBehaviour>();
                // Registering the prefab under NetworkedCharacterKey makes that key resolve to
                // this prefab, which now carries the agent and the action behaviour added just
                // above.
                Addressables.RegisterAsset(ExploreScene.NetworkedCharacterKey, s.NetworkedCharacterPrefab.gameObject);
                // Half a unit from the origin, inside the walkable area; its identifier matches
                // the one listed in the guide event below.
                _valve = NewInteractable("valve-01", new Vector3(0.5f, 0, 0));
                JoinSharedScenario();
            });
            // IsType checks that the team session produced the multiplayer character and casts it
            // in the same step.
            _sam = Assert.IsType<AIMultiplayerCharacterComponent>(_scene.Character);
            // Raised as the guide would raise it, with valve-01 in the list of the scenario's
            // objects.
            RaiseFromGuide(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { "valve-01" }, 0, false, "{}" });

            // Alex is added as a remote player only after this client has spawned Sam.
            _alex = PhotonNetwork.AddRemotePlayer("Alex");
            GameObject avatar = NewObject("Alex");
            // Local helper: each part is a child of the avatar carrying a Renderer, handed to the
            // proxy as head, body or hand.
            Renderer Part(string name) => NewObject(name, avatar.transform).AddComponent<Renderer>();
            Renderer head = Part("Head"), body = Part("Body");
            _alexAvatar = Add<PlayerProxyBehaviour>(avatar, "_head", head.transform, "_body", body.transform, "_headRenderer", head, "_bodyRenderer", body,
                "_handRenderers", new[] { Part("Hand") }, "_views", new PhotonView[0]);
            // Activated only once the proxy's fields are set.
            avatar.SetActive(true);
            // Alex owns the avatar's view, and the look-target test relies on this to match Sam's
            // eye target to this avatar's head.
            avatar.GetComponent<PhotonView>().TransferOwnership(_alex);
        }

        /// <summary>
        /// The player asks Sam while Alex owns him: Sam stays Alex's and the player is told he is busy.
        /// </summary>
        private void AssertAskingIsRefused()
        {
            _scene.Type("Where is the valve?");
            Assert.Same(_alex, SamView.Owner);
            Assert.Equal("Thinking...", Hint);
        }

        /// <summary>
        /// A property, so every read builds a new action and no test sees changes another test
        /// made.
        /// </summary>
        private static AICharacterAction Highlight => new AICharacterAction { action = "highlight", objectName = "Valve" };

        [Fact]
        public void M8_SamLooksAtItsOwnerAndIsTakenOverByThePlayerWhoAsks()
        {
            PlayTogether();
            Eyes eyes = _sam.GetComponentInChildren<Eyes>();

            // Once Alex owns Sam, Sam's eyes follow the head of Alex's avatar.
            SamView.TransferOwnership(_alex);
            Assert.Same(_alexAvatar.Head, eyes.lookTarget);

            // Alex owns Sam but is neither busy nor conversing, so the player's question takes Sam
            // over: ownership moves here and the eyes let go of Alex.
            _scene.Type("Where is the valve?");

            Assert.True(_sam.IsOwnedByMe());
            Assert.Null(eyes.lookTarget);
            Assert.True(EngineLoop.RunUntil(() => !_sam.IsBusy && _scene.Input.interactable, 20f));
            // Tags are stripped because chat lines carry rich-text markup; the expected reply is
            // the question itself.
            Assert.Contains(_scene.ChatLines, line => Regex.Replace(line, "<[^>]+>", "") == "Sam: Where is the valve?");
        }

        [Fact]
        public void A11_ChatTravelsBetweenThePlayersOfATeamRoom()
        {
            PlayTogether();
            var sent = new System.Collections.Generic.List<EventData>();
            // Keeps only events addressed to the other clients, which is what Alex's client would
            // receive.
            PhotonNetwork.EventRaised += (data, options) => { if (options.Receivers == ReceiverGroup.Others) sent.Add(data); };

            _scene.Type("Where is the valve?");
            Assert.True(EngineLoop.RunUntil(() => !_sam.IsBusy && _scene.Input.interactable, 20f));

            // One exchange sends three events in this order: the player's question, the loading
            // notice, then Sam's answer.
            Assert.Equal(new[] { MultiplayerEvent.AI_CHAT_MESSAGE, MultiplayerEvent.AI_CHAT_LOADING, MultiplayerEvent.AI_CHAT_MESSAGE }, sent.Select(e => (MultiplayerEvent)e.Code));
            // The answer's payload is an object array of sender JSON, receiver JSON and text.
            var answer = (object[])sent[2].CustomData;
            // The sender is Sam, the receiver is this client's user Demo Trainer, and the text
            // repeats the question.
            Assert.Equal(("Sam", "Demo Trainer", "Where is the valve?"), (Newtonsoft.Json.JsonConvert.DeserializeObject<ChatUser>((string)answer[0], ChatUser.JsonConverter).userName,
                Newtonsoft.Json.JsonConvert.DeserializeObject<ChatUser>((string)answer[1], ChatUser.JsonConverter).userName, (string)answer[2]));

            // Alex asks Sam on his client: the line shows here and is kept, and is not sent back.
            string alex = Newtonsoft.Json.JsonConvert.SerializeObject(ChatUser.Player("Alex"), ChatUser.JsonConverter);
            RaiseFromGuide(MultiplayerEvent.AI_CHAT_MESSAGE, new object[] { alex, answer[0], "Is it open?" });
            Assert.Equal("Alex: Is it open?", Regex.Replace(_scene.ChatLines.Last(), "<[^>]+>", ""));
            Assert.Equal("Is it open?", EchoExplore.aiChat.MessageBoard.GetAIMessages(ChatUser.AI("Sam")).Last().text);
            Assert.Equal(3, sent.Count);

            // Two steps let the leave complete before the board is used.
            PhotonNetwork.LeaveRoom();
            EngineLoop.Step(2);
            EchoExplore.aiChat.MessageBoard.PostMessage(ChatUser.AI("Sam"), ChatUser.Player("Alex"), "Yes.");
            // Still three: a reply posted after leaving the room raises no event.
            Assert.Equal(3, sent.Count);
        }

        [Fact]
        public void A7_TeamSessionTakesTheDailyLimitFromTheRoom()
        {
            PlayTogether();
            // Only the room property is set, so the refusal below has to come from the room rather
            // than from this user's own count.
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { PUNSession.REACHED_DAILY_AI_INTERACTION_LIMIT_PROPERTY, true } });

            _scene.Type("Where is the valve?");

            // Sam's refusal line must appear within 10 seconds of the question.
            Assert.True(EngineLoop.RunUntil(() => _scene.ChatLines.Any(line => Regex.Replace(line, "<[^>]+>", "") == "Sam: We talked enough for today."), 10f, realTime: true));
        }

        [Fact]
        public void M8_BusyCharacterCannotBeTakenOver()
        {
            PlayTogether();
            // Alex owns Sam and runs a highlight on him through the AI action event, so Sam is
            // busy when the player asks.
            SamView.TransferOwnership(_alex);
            EchoNetwork.RaiseAIAction(SamView.ViewID, Highlight);
            EngineLoop.Step();
            // The outline shows that the highlight is running.
            Assert.NotNull(_valve.GetComponent<Outline>());

            AssertAskingIsRefused();
        }

        [Fact]
        public void M8_OwnerConversingWithSamRefusesTakeOver()
        {
            PlayTogether();
            SamView.TransferOwnership(_alex);
            // Alex is not running any action; his player property saying he is conversing with the
            // AI must be enough to block the take-over.
            _alex.SetCustomProperties(new Hashtable { { PUNSession.IS_CONVERSING_WITH_AI_PROPERTY, true } });

            AssertAskingIsRefused();
        }

        [Fact]
        public void M8_HighlightComesOverEvent23ForTheOwnViewOnly()
        {
            PlayTogether();
            // An action addressed to a different view ID must be ignored by Sam.
            EchoNetwork.RaiseAIAction(SamView.ViewID + 1, Highlight);
            EngineLoop.Step(2);
            Assert.Null(_valve.GetComponent<Outline>());

            // The action rides in the message as JSON between bars; since the reply repeats the
            // text, Sam's own answer carries the highlight.
            _scene.Type("Look. |{\"action\":\"highlight\",\"objectName\":\"Valve\"}|");

            Assert.True(EngineLoop.RunUntil(() => _valve.GetComponent<Outline>() != null, 20f));
        }

        [Fact]
        public void M8_SecondHighlightBeforeTheFirstEndsLeavesNoOutline()
        {
            PlayTogether();
            EchoNetwork.RaiseAIAction(SamView.ViewID, Highlight);
            // One second in, the first highlight is still running when the second arrives.
            EngineLoop.RunFor(1f);

            EchoNetwork.RaiseAIAction(SamView.ViewID, Highlight);

            // Within 10 seconds the outline must be gone and Sam free again, with no outline left
            // over from either highlight.
            Assert.True(EngineLoop.RunUntil(() => _valve.GetComponent<Outline>() == null && !_sam.IsBusy, 10f));
        }

        [Fact]
        public void M8_TheSpokenReplyIsRecordedForTheOthersWhoseCopySpeaksIt()
        {
            PlayTogether();
            // The echoed reply has two sentences, which the test expects to produce two
            // OnClipRecorded calls and then OnRecordingStopped.
            _scene.Type("Where is the valve? It is next to the door.");
            Assert.True(EngineLoop.RunUntil(() => !_sam.IsBusy && _scene.Input.interactable, 20f));
            // Keeps only the RPCs sent to others on Sam's view.
            var sent = PhotonNetwork.SentToOthers.Where(rpc => rpc.View == SamView).ToArray();
            Assert.Equal(new[] { "OnClipRecorded", "OnClipRecorded", "OnRecordingStopped" }, sent.Select(rpc => rpc.Method));

            // Alex takes Sam over and speaks the same reply: it arrives here as it was sent.
            SamView.TransferOwnership(_alex);
            // Each recorded RPC is replayed to all clients with its own parameters, now under
            // Alex's ownership.
            foreach (var rpc in sent) SamView.RPC(rpc.Method, RpcTarget.All, rpc.Parameters);
            Animator animator = _sam.GetComponentInChildren<Animator>();
            // Within a second this copy is playing audio and has set the Talk flag.
            Assert.True(EngineLoop.RunUntil(() => _sam.LocalAudioSource.isPlaying && animator.GetBool(Talk), 1f));
            // Talk clears once the clips end, and the audio has stopped by then.
            Assert.True(EngineLoop.RunUntil(() => !animator.GetBool(Talk), 20f));
            Assert.False(_sam.LocalAudioSource.isPlaying);
        }
    }
}
