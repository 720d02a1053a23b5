using System;
using System.IO;
using Echo.Backend;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.Scenario;
using ExitGames.Client.Photon;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Echo.Tests
{
    /// <summary>
    /// Base of the tests: each starts from a clean engine and cache, and builds its objects as a
    /// scene would.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected const string Email = "trainer@echo.example";
        protected const string Password = "echo-demo";

        protected EngineTest()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "echo-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ECHO_ENCRYPTION_KEY", "test-encryption-key");
            EchoExplore.CurrentExploreMode = ExploreMode.DESKTOP;
        }

        protected BackendServer Backend { get; private set; }

        public virtual void Dispose()
        {
            Backend?.Dispose();
            if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
        }

        /// <summary>An inactive object, so its components' fields can be set before Awake runs.</summary>
        protected static GameObject NewObject(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields, given as name/value pairs.</summary>
        protected static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            var component = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                EngineLoop.SetSerializedField(component, (string)fields[i], fields[i + 1]);
            }
            return component;
        }

        /// <summary>Starts the backend stand-in (with the seed data unless given) and the app object pointed at it.</summary>
        protected GameObject StartApp(EchoAppType appType, JObject data = null)
        {
            Backend = BackendServer.Start(data ?? BackendServer.LoadSeed());
            Environment.SetEnvironmentVariable("ECHO_API_URL", Backend.ApiUrl);
            GameObject app = NewObject("EchoApp");
            Add<EchoApp>(app, "_appType", appType);
            app.SetActive(true);
            return app;
        }

        protected static TMP_Text NewText(string name, Transform parent = null)
        {
            GameObject go = NewObject(name, parent);
            go.SetActive(true);
            return go.AddComponent<TextMeshProUGUI>();
        }

        /// <summary>A menu's popup (inactive, as a scene holds it) with its title, body and buttons.</summary>
        protected static Popup NewPopup(Transform parent)
        {
            GameObject popupObject = NewObject("Popup", parent);
            Button NewButton(string name) => NewObject(name, popupObject.transform).AddComponent<Button>();
            return Add<Popup>(popupObject, "_titleText", NewText("Title", popupObject.transform), "_bodyText", NewText("Body", popupObject.transform),
                "_confirmButton", NewButton("Confirm"), "_cancelButton", NewButton("Cancel"));
        }

        protected static string PopupText(Popup popup, string part) => popup.transform.Find(part).GetComponent<TMP_Text>().text;

        protected static void Click(Popup popup, string button) => popup.transform.Find(button).GetComponent<Button>().onClick.Invoke();

        /// <summary>Runs a content load to its end, as the app's loading screens do.</summary>
        protected static void Load(Echo.Networking.ContentLoadOperation operation)
        {
            operation.Localize(new UnityEngine.Localization.LocalizedStringTable("Content"));
            operation.Start();
            Assert.True(EngineLoop.RunUntil(() => !operation.keepWaiting, 30f));
            Assert.True(operation.IsDone);
        }

        /// <summary>A signed-in player in the loaded scenario, its AI character spawned and the scenario playing.</summary>
        protected ExploreScene Play(System.Action<ExploreScene> beforeSpawn = null, bool speechRecognizer = true)
        {
            StartApp(EchoAppType.EXPLORE);
            UserInOrganization user = SignIn();
            Load(EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(user));
            EchoExplore.scenario.SelectedScenario = EchoExplore.scenario.GetLoadedScenarios()[0];
            EchoExplore.state.SessionType = ExploreSessionType.INDIVIDUAL;
            var scene = new ExploreScene(EchoExplore.aiChat, speechRecognizer);
            EngineLoop.Step();
            beforeSpawn?.Invoke(scene);
            EchoExplore.state.ChangeState(ExploreState.FINISHED_LOADING_SCENARIO);
            Assert.True(EngineLoop.RunUntil(() => scene.Character != null && !scene.Character.IsInitializing, 10f));
            EchoExplore.state.ChangeState(ExploreState.PLAYING_SCENARIO);
            Assert.True(EngineLoop.RunUntil(() => scene.Character.State == Echo.AI.AICharacterState.IN_CONVERSATION, 2f));
            return scene;
        }

        /// <summary>An interactable of the catalogue placed in the scene.</summary>
        protected static InteractableComponent NewInteractable(string identifier, Vector3 position)
        {
            GameObject go = NewObject(identifier);
            go.transform.position = position;
            var component = Add<InteractableComponent>(go, "_interactableIdentifier", identifier);
            go.SetActive(true);
            return component;
        }

        /// <summary>The participant's side of a guide's shared scenario, on the scene's tagged provider object, alone in the session's room.</summary>
        protected static ExploreScenarioSynchronizer JoinSharedScenario()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("Session");
            // The provider of an individual session gives way to the shared scenario's.
            GameObject.FindWithTag(Echo.Shared.TaggedGameObjects.Provider.Tag)?.SetActive(false);
            GameObject provider = NewObject("ScenarioDataProvider");
            provider.tag = Echo.Shared.TaggedGameObjects.Provider.Tag;
            provider.SetActive(true);
            var synchronizer = provider.AddComponent<ExploreScenarioSynchronizer>();
            EngineLoop.Step();
            synchronizer.Initialize();
            return synchronizer;
        }

        /// <summary>A signed-in team participant's loading screen loads the scenario the guide shared with the session's room.</summary>
        protected static void LoadGuidesScenario()
        {
            Load(EchoApp.GetSharedSystem<ContentSystem>().DownloadAddressableContent(EchoExplore.CurrentUser));
            EchoExplore.state.SessionType = ExploreSessionType.TEAM;
            if (!PhotonNetwork.InRoom)
            {
                PhotonNetwork.OfflineMode = true;
                PhotonNetwork.CreateRoom("Session");
                EngineLoop.Step();
            }
            var shared = new Networking.ScenarioLoadInfo { scenarioIdentifier = "valve-check", scenarioTitle = "Valve check", model = EchoExplore.models.GetLoadedModelByIdentifier("warehouse") };
            PUNSession.SetRoomProperty(PUNSession.SCENARIO_LOAD_INFO_PROPERTY, Newtonsoft.Json.JsonConvert.SerializeObject(shared));
            PUNSession.SetRoomProperty(PUNSession.SCENARIO_PLAY_MODE_PROPERTY, (int)ScenarioPlayMode.TEAM);
            new GameObject("Loader").AddComponent<ContentSceneLoader>();
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.sceneCount == 2, 5f));
        }

        /// <summary>An event of the guide as it reaches the participants, delivered on the next frame.</summary>
        protected static void RaiseFromGuide(MultiplayerEvent code, object content)
        {
            PhotonNetwork.RaiseEvent((byte)code, content, new RaiseEventOptions { Receivers = ReceiverGroup.All }, SendOptions.SendReliable);
            EngineLoop.Step();
        }

        protected static UserInOrganization SignIn(string email = Email, string password = Password)
        {
            var authentication = EchoApp.GetSharedSystem<AuthenticationSystem>();
            authentication.Login(email, password);
            EngineLoop.Step();
            return authentication.currentUser;
        }
    }
}
