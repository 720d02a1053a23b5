/*
 * Checks how scenario changes travel between the guide and participants in a Photon room run in
 * offline mode. Guide tests start a GuideScenarioSynchronizer, play the valve-lamp relation and
 * read what it sends by deserializing each SCENARIO_CHANGED event into a list of changes.
 * Participant tests play the guide's part themselves: they raise its lifecycle events and feed
 * change batches built with ScenarioChangeCache. They then read parameter values, the screen fade
 * and the events the participant sends back. A listener must be attached before the engine step
 * that delivers the events it should catch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.Scenario;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class ScenarioSyncTests : EngineTest
    {
        /// <summary>Opening the valve switches the lamp on.</summary>
        private static RelationData ValveSwitchesLamp() => new RelationData
        {
            relationIdentifier = "valve-lamp",
            conditions = new JArray(new ConditionContent { interactableIdentifier = "valve-01", parameterTitle = "Open", comparison = ComparisonOperator.EQUAL, value = "true" }.ToJObject()),
            actions = { new ConditionActionData { interactableIdentifier = "lamp-01", parameterTitle = "On", value = "true" } },
        };

        /// <summary>
        /// Builds one change for a batch, with owner -1 unless given; a change carrying the
        /// participant's own actor number is not applied by that participant, as the fade-in test
        /// shows.
        /// </summary>
        private static ChangeInfo Change(string identifier, string title, JToken value, ChangeType type, int instanceIndex, int owner = -1) => new ChangeInfo
        {
            interactableIdentifier = identifier, parameterTitle = title, value = value, changeType = type, scenarioInstanceIndex = instanceIndex, ownerActorNumber = owner,
        };

        /// <summary>
        /// Packs the changes, in the order given, into the bytes that RaiseScenarioChanged hands to
        /// participants as one batch.
        /// </summary>
        private static byte[] Batch(params ChangeInfo[] changes)
        {
            var cache = new ScenarioChangeCache();
            foreach (ChangeInfo change in changes) cache.Add(change);
            return cache.GetChangeBytes();
        }

        /// <summary>
        /// First throws when no interactable has that identifier, so a missing interactable fails
        /// the test instead of reading as false.
        /// </summary>
        private static bool Value(IScenarioDataProvider provider, string identifier, string title) =>
            provider.GetInteractables().First(i => i.Identifier == identifier).GetParameter(title).GetCurrentJValue().Value<bool>();

        /// <summary>The app signed in with its content, the valve and the lamp in the scene.</summary>
        private void StartWithValveAndLamp(EchoAppType appType)
        {
            // The organisation content is downloaded with the signed-in user and loaded before the
            // valve and lamp are created at two different positions.
            StartApp(appType);
            Load(EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(SignIn()));
            NewInteractable("valve-01", Vector3.zero);
            NewInteractable("lamp-01", Vector3.one);
        }

        private GuideScenarioSynchronizer StartGuide()
        {
            StartWithValveAndLamp(EchoAppType.GUIDE);
            // Offline mode lets the room exist without a server.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("Session");
            GameObject go = NewObject("ScenarioDataProvider");
            go.SetActive(true);
            var guide = go.AddComponent<GuideScenarioSynchronizer>();
            // One engine step runs before Initialize, so the newly added component has been
            // through a frame first.
            EngineLoop.Step();
            guide.Initialize();
            return guide;
        }

        private static List<List<ChangeInfo>> SentBatches()
        {
            // The returned list is live: it grows on later engine steps in arrival order, so it
            // must be created before the changes it should capture are made.
            var batches = new List<List<ChangeInfo>>();
            PhotonNetwork.NetworkingClient.EventReceived += data =>
            {
                if (data.Code == (byte)MultiplayerEvent.SCENARIO_CHANGED) batches.Add(ScenarioJsonUtility.DeserializeBytesTo<List<ChangeInfo>>((byte[])data.CustomData));
            };
            return batches;
        }

        [Fact]
        public void M4_GuideSendsItsScenarioChangesInBatchesOfFifty()
        {
            GuideScenarioSynchronizer guide = StartGuide();
            List<List<ChangeInfo>> batches = SentBatches();
            EchoGuide.scenarioPlaying.PlayScenario(new[] { ValveSwitchesLamp() });
            ParameterInstance brightness = guide.GetParameter("lamp-01", "Brightness");
            // 117 scenario values from 0.01 up to 1.17, followed by one simulated value of 2.
            for (int i = 1; i <= 117; i++) brightness.SetValue(i / 100f, ChangeType.SCENARIO_VALUE);
            brightness.SetValue(2f, ChangeType.USER_SIMULATED_VALUE);

            // 0.15 s in, only the first batch has gone; the rest follow within the next 0.3 s.
            EngineLoop.RunFor(0.15f);
            Assert.Single(batches);
            EngineLoop.RunFor(0.3f);

            // 50 + 50 + 20 = 120 changes. The first is the valve's initial default false, and the
            // last is the 117th value 1.17 for instance 0, so the simulated 2 is not the last
            // change sent.
            Assert.Equal(new[] { 50, 50, 20 }, batches.Select(batch => batch.Count));
            ChangeInfo first = batches[0][0], last = batches[2][19];
            Assert.Equal(("valve-01", "Open", ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE, false), (first.interactableIdentifier, first.parameterTitle, first.changeType, first.value.Value<bool>()));
            Assert.Equal(("lamp-01", "Brightness", 1.17f, 0), (last.interactableIdentifier, last.parameterTitle, last.value.Value<float>(), last.scenarioInstanceIndex));
        }

        [Fact]
        public void M4_UserChangeRunsTheRelationsStopDropsUnsentChangesAndRestartStartsAfresh()
        {
            GuideScenarioSynchronizer guide = StartGuide();
            List<List<ChangeInfo>> batches = SentBatches();
            var evaluations = new List<SimulationType>();
            guide.ScenarioEvaluated += evaluations.Add;
            int resets = 0;
            guide.ScenarioReset += () => resets++;
            EchoGuide.scenarioPlaying.PlayScenario(new[] { ValveSwitchesLamp() });
            // Lets the changes from starting the play go out as the first batch.
            EngineLoop.RunFor(0.15f);

            guide.GetParameter("valve-01", "Open").Input(true);
            EngineLoop.RunFor(0.15f);
            Assert.True(Value(guide, "lamp-01", "On"));
            Assert.Equal(2, evaluations.Count);
            // The user's input comes first in the second batch and the lamp action it triggers
            // after it, with two evaluations run so far.
            Assert.Equal(new[] { (ChangeType.USER_VALUE, "Open"), (ChangeType.SCENARIO_ACTION, "On") }, batches[1].Select(c => (c.changeType, c.parameterTitle)));

            guide.GetParameter("valve-01", "Open").Input(false);
            // The second input is made one step before the stop; 0.3 s later no third batch has
            // gone, so changes not yet sent are dropped on stop.
            EngineLoop.Step();
            EchoGuide.scenarioPlaying.SetState(ScenarioState.STOPPED);
            EngineLoop.RunFor(0.3f);
            Assert.Equal(2, batches.Count);
            Assert.False(guide.CanInteractWithScenario());

            // A restart resets once, allows interaction again, puts the valve back to false and
            // sends a fresh batch of three changes.
            guide.RequestReload(ScenarioReloadType.RESTART);
            EngineLoop.RunFor(0.15f);
            Assert.Equal(1, resets);
            Assert.True(guide.CanInteractWithScenario());
            Assert.False(Value(guide, "valve-01", "Open"));
            Assert.Equal(3, batches[2].Count);
        }

        private ExploreScenarioSynchronizer StartParticipant()
        {
            // Explore app with the valve and lamp, returning the participant's synchronizer.
            StartWithValveAndLamp(EchoAppType.EXPLORE);
            return JoinSharedScenario();
        }

        [Fact]
        public void M5_TheSynchronizerOfTheSceneFollowsTheGuideOnceTheScenarioHasLoaded()
        {
            StartWithValveAndLamp(EchoAppType.EXPLORE);
            GameObject provider = NewObject("ScenarioDataProvider");
            // The object carries the provider tag, and the synchronizer is added to it directly
            // rather than by joining.
            provider.tag = Echo.Shared.TaggedGameObjects.Provider.Tag;
            provider.SetActive(true);
            var participant = provider.AddComponent<ExploreScenarioSynchronizer>();

            LoadGuidesScenario();
            // The payload holds the loaded identifiers, an instance index, a flag and a JSON
            // string; index 0 matches the change raised next.
            RaiseFromGuide(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { "valve-01" }, 0, false, "{}" });
            EchoNetwork.RaiseScenarioChanged(Batch(Change("valve-01", "Open", true, ChangeType.SCENARIO_VALUE, 0)));
            EngineLoop.Step();

            // The guide's value is taken once the scenario is loaded and the initialized event
            // raised.
            Assert.True(Value(participant, "valve-01", "Open"));
        }

        [Fact]
        public void M5_ParticipantTakesTheGuidesValuesAndFadesInOnceTheySettle()
        {
            ExploreScenarioSynchronizer participant = StartParticipant();
            var heard = new List<byte>();
            PhotonNetwork.NetworkingClient.EventReceived += data => heard.Add(data.Code);
            EchoExplore.screen.Fade.FadeScreen(false, true);
            // This scene is initialized with instance index 2.
            RaiseFromGuide(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { "valve-01", "lamp-01" }, 2, true, "{\"playMode\":1}" });

            // Brightness for instance 2 is taken. Lamp On belongs to instance 1 and is ignored.
            // Valve Open is for instance 2 but is owned by this participant's actor number, so it
            // is ignored too.
            EchoNetwork.RaiseScenarioChanged(Batch(
                Change("lamp-01", "Brightness", 0.75f, ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE, 2),
                Change("lamp-01", "On", true, ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE, 1),
                Change("valve-01", "Open", true, ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE, 2, PhotonNetwork.LocalPlayer.ActorNumber)));
            EngineLoop.Step();

            Assert.Equal(0.75f, participant.GetParameter("lamp-01", "Brightness").GetCurrentJValue().Value<float>());
            Assert.False(Value(participant, "lamp-01", "On"));
            Assert.False(Value(participant, "valve-01", "Open"));
            // 0.9 s later the screen is still fully faded and SCENARIO_INITIALIZED has not been
            // sent; within two more seconds the fade clears and the event is sent.
            EngineLoop.RunFor(0.9f);
            Assert.Equal(1f, EchoExplore.screen.Fade.Opacity);
            Assert.DoesNotContain((byte)MultiplayerEvent.SCENARIO_INITIALIZED, heard);
            Assert.True(EngineLoop.RunUntil(() => EchoExplore.screen.Fade.Opacity == 0f, 2f));
            Assert.Contains((byte)MultiplayerEvent.SCENARIO_INITIALIZED, heard);
        }

        [Fact]
        public void M5_UserChangeIsSentOnceStartedAndSimulatedAndItsCancelTakesTheSimulationBack()
        {
            ExploreScenarioSynchronizer participant = StartParticipant();
            var requests = new List<(byte code, JObject json)>();
            PhotonNetwork.NetworkingClient.EventReceived += data =>
            {
                // Only string payloads are kept, which leaves out the byte change batches.
                if (data.CustomData is string json) requests.Add((data.Code, JObject.Parse(json)));
            };
            var evaluations = new List<SimulationType>();
            participant.ScenarioEvaluated += evaluations.Add;
            // The relations reach the participant as UTF-8 JSON bytes before the scene is
            // initialized with instance 2.
            RaiseFromGuide(MultiplayerEvent.GUIDE_INITIALIZING_SCENARIO_SCENE, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new[] { ValveSwitchesLamp() })));
            RaiseFromGuide(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { "valve-01", "lamp-01" }, 2, false, "{}" });
            ParameterInstance open = participant.GetParameter("valve-01", "Open");

            // Input before STARTED_SCENARIO sends nothing, and the valve still reads false.
            open.Input(true);
            EngineLoop.Step(2);
            Assert.Empty(requests);
            Assert.False(Value(participant, "valve-01", "Open"));
            RaiseFromGuide(MultiplayerEvent.STARTED_SCENARIO, null);
            // After the start, the input is simulated locally and the lamp switches on with one
            // USER_SIMULATED evaluation. It is also sent once as an update request carrying
            // instance 2 and the local actor number.
            EngineLoop.Step(2);

            Assert.True(Value(participant, "lamp-01", "On"));
            Assert.Equal(SimulationType.USER_SIMULATED, evaluations.Single());
            (byte code, JObject change) = requests.Single();
            Assert.Equal((byte)MultiplayerEvent.PARAMETER_UPDATE_REQUEST, code);
            Assert.Equal(("valve-01", "Open", true, 2, PhotonNetwork.LocalPlayer.ActorNumber),
                ((string)change["interactableIdentifier"], (string)change["parameterTitle"], (bool)change["value"], (int)change["scenarioInstanceIndex"], (int)change["ownerActorNumber"]));

            // Cancelling takes both values back to false and sends a cancel request for instance
            // 2.
            open.CancelChange();
            EngineLoop.Step(2);
            Assert.False(Value(participant, "valve-01", "Open"));
            Assert.False(Value(participant, "lamp-01", "On"));
            Assert.Equal(((byte)MultiplayerEvent.PARAMETER_UPDATE_CANCEL_REQUEST, 2), (requests.Last().code, (int)requests.Last().json["scenarioInstanceIndex"]));
        }

        [Fact]
        public void M5_AReloadTheGuideStartsFadesBackInOnceTheDefaultsSettle()
        {
            StartParticipant();
            RaiseFromGuide(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { "valve-01", "lamp-01" }, 0, true, "{}" });
            byte[] defaults = Batch(Change("lamp-01", "Brightness", 0.25f, ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE, 0));
            EchoNetwork.RaiseScenarioChanged(defaults);
            RaiseFromGuide(MultiplayerEvent.STARTED_SCENARIO, null);
            // The scenario runs with its defaults settled before the reload arrives.
            EngineLoop.RunFor(1.5f);

            // The reload is followed by the same defaults and a new start; after 3 s the screen is
            // fully clear.
            RaiseFromGuide(MultiplayerEvent.RELOADED_SCENARIO, null);
            EchoNetwork.RaiseScenarioChanged(defaults);
            RaiseFromGuide(MultiplayerEvent.STARTED_SCENARIO, null);

            EngineLoop.RunFor(3f);
            Assert.Equal(0f, EchoExplore.screen.Fade.Opacity);
        }

        [Fact]
        public void M5_AReloadAfterTheGuideStoppedFadesBackInOnceTheDefaultsSettle()
        {
            StartParticipant();
            RaiseFromGuide(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { "valve-01", "lamp-01" }, 0, false, "{}" });
            RaiseFromGuide(MultiplayerEvent.STARTED_SCENARIO, null);
            // Here the guide stops before reloading; the fade still clears after the defaults that
            // follow the reload.
            RaiseFromGuide(MultiplayerEvent.STOPPED_SCENARIO, null);

            RaiseFromGuide(MultiplayerEvent.RELOADED_SCENARIO, null);
            EchoNetwork.RaiseScenarioChanged(Batch(Change("lamp-01", "Brightness", 0.25f, ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE, 0)));
            RaiseFromGuide(MultiplayerEvent.STARTED_SCENARIO, null);

            EngineLoop.RunFor(3f);
            Assert.Equal(0f, EchoExplore.screen.Fade.Opacity);
        }

        [Fact]
        public void M5_ACancelBeforeTheGuideInitializedTheScenarioIsStillSent()
        {
            StartParticipant();
            var heard = new List<byte>();
            PhotonNetwork.NetworkingClient.EventReceived += data => heard.Add(data.Code);

            // No GUIDE_INITIALIZED event has been raised, so the valve's component is taken
            // straight from the scene.
            Object.FindObjectsByType<InteractableComponent>(FindObjectsSortMode.None).First(c => c.Identifier == "valve-01").GetParameter("Open").CancelChange();
            EngineLoop.Step();

            Assert.Contains((byte)MultiplayerEvent.PARAMETER_UPDATE_CANCEL_REQUEST, heard);
        }

        [Fact]
        public void M5_RequestedReloadFadesOutResetsAndFadesBackInOnceTheDefaultsSettle()
        {
            ExploreScenarioSynchronizer participant = StartParticipant();
            string[] loaded = { "valve-01", "lamp-01" };
            RaiseFromGuide(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { loaded, 0, false, "{}" });
            RaiseFromGuide(MultiplayerEvent.STARTED_SCENARIO, null);
            EchoNetwork.RaiseScenarioChanged(Batch(Change("lamp-01", "Brightness", 0.5f, ChangeType.SCENARIO_VALUE, 0)));
            EngineLoop.RunFor(1.5f);
            int resets = 0;
            participant.ScenarioReset += () => resets++;

            // A requested reload answered by the guide fades the screen out and resets once.
            // Brightness drops from 0.5 to 0, and interaction is blocked until defaults arrive.
            participant.RequestReload(ScenarioReloadType.DEFAULT);
            RaiseFromGuide(MultiplayerEvent.RELOADED_SCENARIO, null);
            Assert.True(EngineLoop.RunUntil(() => EchoExplore.screen.Fade.Opacity == 1f, 2f));
            Assert.Equal(1, resets);
            Assert.Equal(0f, participant.GetParameter("lamp-01", "Brightness").GetCurrentJValue().Value<float>());
            Assert.False(participant.CanInteractWithScenario());

            // With new defaults the screen is still fully faded at 0.9 s, then clears within 2 s
            // with brightness 0.25.
            EchoNetwork.RaiseScenarioChanged(Batch(Change("lamp-01", "Brightness", 0.25f, ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE, 0)));
            EngineLoop.RunFor(0.9f);
            Assert.Equal(1f, EchoExplore.screen.Fade.Opacity);
            Assert.True(EngineLoop.RunUntil(() => EchoExplore.screen.Fade.Opacity == 0f, 2f));
            Assert.Equal(0.25f, participant.GetParameter("lamp-01", "Brightness").GetCurrentJValue().Value<float>());

            // Raising the same initialized event again still leaves two interactables, not four.
            RaiseFromGuide(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { loaded, 0, false, "{}" });
            Assert.Equal(2, participant.GetInteractables().Length);
        }
    }
}
