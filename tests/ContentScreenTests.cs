/*
 * Tests the content-download screens and the scenario scene loader. Each UnityEvent built by Event
 * appends its name to _events, so a test can check which outcome fired and how often. The guest
 * tests first run JoinAsGuest, which joins an offline Photon room carrying the host's storage
 * info, and then build the Explore guest screen. The My Echo tests build MyEchoContentUIManager
 * for a signed-in user. The last test downloads organisation and addressable content, selects the
 * first scenario, then checks the fade, scene loading, progress and state sequence driven by
 * ContentSceneLoader.
 */
using System.Collections.Generic;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.Shared.Api;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class ContentScreenTests : EngineTest
    {
        private readonly List<string> _events = new();
        private Popup _popup;
        private TMP_Text _status;
        private GameObject _bar;

        /// <summary>
        /// When invoked, the event appends its name to _events, which records the order and count
        /// of outcomes.
        /// </summary>
        private UnityEvent Event(string name)
        {
            var unityEvent = new UnityEvent();
            unityEvent.AddListener(() => _events.Add(name));
            return unityEvent;
        }

        private static LocalizedString Text(string key) => new LocalizedString("Content", key);

        /// <summary>The guest's content screen under the Explore menu, as the scene holds it.</summary>
        private ExploreGuestContentUIManager BuildGuestScreen(GameObject vrWindow)
        {
            GameObject menu = NewObject("Menu");
            _popup = NewPopup(menu.transform);
            var menuManager = Add<ExploreMenuManager>(menu, "defaultPopup", _popup);
            GameObject screen = NewObject("Content", menu.transform);
            screen.SetActive(true);
            _status = NewText("Status", screen.transform);
            _bar = NewObject("Bar", screen.transform);
            var manager = Add<ExploreGuestContentUIManager>(screen,
                "contentLoadStatusText", _status, "contentLoadStatusBar", _bar,
                "contentLoadStatusBarProgress", _bar.AddComponent<Image>(), "contentLoadStatusBarText", NewText("BarText", _bar.transform),
                "contentLoadStatusButtonConfirm", NewObject("Yes").AddComponent<Button>(), "contentLoadStatusButtonCancel", NewObject("No").AddComponent<Button>(),
                "contentLoadVRPopupWindow", vrWindow, "contentLoadVRPopupText", NewText("VRText", vrWindow.transform),
                "contentStatusChecking", Text("checking"), "contentStatusFound", Text("found"), "contentStatusCompleted", Text("completed"),
                "contentStatusLoadFail", Text("failed"), "contentPopupTitle", Text("update"), "contentPopupTextFilesize", Text("size: "),
                "contentPopupTextRequirement", Text("content needed"), "contentPopupTextConfirmation", Text("download?"),
                "contentPopupErrorTitle", Text("error"), "contentPopupErrorText", Text("load failed"),
                "_stringTable", new LocalizedStringTable("Content"), "_menuManager", menuManager,
                "onContentUpdateComplete", Event("complete"), "onContentUpdateDecline", Event("decline"), "onContentLoadFail", Event("fail"));
            menu.SetActive(true);
            return manager;
        }

        /// <summary>A guest, online and not signed in, joins the room of a host that shares its storage.</summary>
        private void JoinAsGuest()
        {
            StartApp(EchoAppType.EXPLORE);
            var info = new AddressableContentInfo { catalogStorageName = "demo-organisation", catalogStorageUrl = "https://content.storage.example", catalogStorageSasToken = "?sv=demo" };
            var connection = EchoApp.GetSharedSystem<ConnectionSystem>();
            connection.CheckConnection();
            Assert.True(EngineLoop.RunUntil(() => connection.HasConnection));
            bool joined = false;
            EchoExplore.multiplayer.JoinedRoom += () => joined = true;
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("Session", new RoomOptions { CustomRoomProperties = new Hashtable { { PUNSession.ADDRESSABLE_CONTENT_INFO_PROPERTY, info.ToJson(true) } } });
            Assert.True(EngineLoop.RunUntil(() => joined));
        }

        [Fact]
        public void C7_GuestIsAskedThenDownloadsTheHostsContent()
        {
            JoinAsGuest();
            ExploreGuestContentUIManager manager = BuildGuestScreen(NewObject("VR"));
            Assert.Equal("checking", _status.text);

            manager.LoadContent();

            Assert.True(EngineLoop.RunUntil(() => _popup.gameObject.activeSelf));
            Assert.Equal(("found", "update"), (_status.text, PopupText(_popup, "Title")));
            // The body joins the requirement, size and confirmation lines, with the size shown to
            // two decimals.
            Assert.Equal("content needed\nsize: 0.00 MB\ndownload?", PopupText(_popup, "Body"));
            // Confirming starts the download. The bar shows, then "complete" is the only event,
            // the status reads "completed", the bar hides and a cache exists for the loaded
            // catalogs.
            Click(_popup, "Confirm");
            Assert.True(_bar.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => _events.Count > 0, 30f));
            Assert.Equal(new[] { "complete" }, _events);
            Assert.Equal("completed", _status.text);
            Assert.False(_bar.activeSelf);
            Assert.True(EchoExplore.addressables.CacheExistsForLoadedCatalogs());
        }

        [Fact]
        public void C7_VRGuestCanDeclineTheDownload()
        {
            JoinAsGuest();
            // In VR mode the same question appears in the VR window instead of the popup.
            // Declining closes it and raises only "decline".
            EchoExplore.CurrentExploreMode = ExploreMode.VR;
            GameObject window = NewObject("VR");
            ExploreGuestContentUIManager manager = BuildGuestScreen(window);

            manager.LoadContent();

            Assert.True(EngineLoop.RunUntil(() => window.activeSelf));
            Assert.Equal("content needed\nsize: 0.00 MB\ndownload?", window.GetComponentInChildren<TMP_Text>().text);
            manager.OnAddressableContentUpdateDeclined();
            Assert.False(window.activeSelf);
            Assert.Equal(new[] { "decline" }, _events);
        }

        [Fact]
        public void C7_WithoutCatalogsTheLoadOnlyFails()
        {
            StartApp(EchoAppType.EXPLORE);
            // The shared info is set directly, without joining a room and with no SAS token. The
            // load fails and shows the error popup, and "fail" is raised only when that popup is
            // confirmed.
            EchoExplore.multiplayer.SharedAddressableInfo = new AddressableContentInfo { catalogStorageName = "demo-organisation", catalogStorageUrl = "https://content.storage.example" };
            ExploreGuestContentUIManager manager = BuildGuestScreen(NewObject("VR"));

            manager.LoadContent();
            EngineLoop.RunFor(2f);

            Assert.Equal(("failed", "error"), (_status.text, PopupText(_popup, "Title")));
            Assert.Empty(_events);
            Click(_popup, "Confirm");
            Assert.Equal(new[] { "fail" }, _events);
        }

        /// <summary>
        /// Same layout as the guest screen, but MyEchoContentUIManager names its fields with a
        /// leading underscore and raises success or fail.
        /// </summary>
        private MyEchoContentUIManager BuildMyEchoScreen()
        {
            GameObject menu = NewObject("Menu");
            _popup = NewPopup(menu.transform);
            Add<MyEchoMenuManager>(menu, "defaultPopup", _popup);
            GameObject screen = NewObject("Content", menu.transform);
            screen.SetActive(true);
            _status = NewText("Status", screen.transform);
            _bar = NewObject("Bar", screen.transform);
            var manager = Add<MyEchoContentUIManager>(screen, "_contentLoadStatusText", _status, "_contentLoadStatusBar", _bar,
                "_contentLoadStatusBarProgress", _bar.AddComponent<Image>(), "_contentLoadStatusBarText", NewText("BarText", _bar.transform),
                "_stringTable", new LocalizedStringTable("Content"), "_contentLoadFailTitle", Text("error"), "_contentLoadFailText", Text("failed"),
                "_contentLoadSuccessText", Text("ready"), "onContentLoadSuccess", Event("success"), "onContentLoadFail", Event("fail"));
            menu.SetActive(true);
            return manager;
        }

        [Fact]
        public void C7_MyEchoContentDownloadShowsProgressThenSuccess()
        {
            StartApp(EchoAppType.MY_ECHO);
            SignIn();
            MyEchoContentUIManager manager = BuildMyEchoScreen();

            manager.LoadContent();

            // The bar is visible right after LoadContent, before any frame has run.
            Assert.True(_bar.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => _events.Count > 0, 30f));
            Assert.Equal(new[] { "success" }, _events);
            Assert.Equal("ready", _status.text);
            // fillAmount reaches 1 before the bar is hidden.
            Assert.Equal(1f, _bar.GetComponent<Image>().fillAmount);
            Assert.False(_bar.activeSelf);
            Assert.True(MyEcho.scenarios.HasLoadedScenarios);
        }

        [Fact]
        public void C7_MyEchoContentFailureIsConfirmedInAPopup()
        {
            StartApp(EchoAppType.MY_ECHO);
            // The expired token makes the download fail. The popup body shows the error text, and
            // "fail" waits for the confirm.
            SignIn().api_access_token = "expired";
            MyEchoContentUIManager manager = BuildMyEchoScreen();

            manager.LoadContent();

            Assert.True(EngineLoop.RunUntil(() => _popup.gameObject.activeSelf, 30f));
            Assert.Equal(("failed", "echo_operation_models_error"), (_status.text, PopupText(_popup, "Body")));
            Assert.Empty(_events);
            Click(_popup, "Confirm");
            Assert.Equal(new[] { "fail" }, _events);
        }

        [Fact]
        public void C8_ScenarioScenesLoadBehindTheFadeWithProgressThenFadeBackIn()
        {
            StartApp(EchoAppType.EXPLORE);
            UserInOrganization user = SignIn();
            var content = EchoApp.GetSharedSystem<ContentSystem>();
            // The organisation data and then the addressable content are localized against the
            // Content table, started, and each awaited before the next begins.
            foreach (ContentLoadOperation operation in new[] { content.DownloadOrganisationData(user), content.DownloadAddressableContent(user) })
            {
                operation.Localize(new LocalizedStringTable("Content"));
                operation.Start();
                Assert.True(EngineLoop.RunUntil(() => operation.IsDone, 30f));
            }
            // With a scenario selected and an INDIVIDUAL session, the added ContentSceneLoader
            // starts on its own. The fade goes fully opaque and the shared scenario load info is
            // set before the scenes load.
            EchoExplore.scenario.SelectedScenario = EchoExplore.scenario.GetLoadedScenarios()[0];
            EchoExplore.state.SessionType = ExploreSessionType.INDIVIDUAL;
            var loader = new GameObject("Loader").AddComponent<ContentSceneLoader>();
            var progress = new List<float>();
            var states = new List<ExploreState>();
            EchoExplore.ExploreStateChanged += states.Add;

            EngineLoop.Step();
            Assert.True(EngineLoop.RunUntil(() => EchoExplore.screen.Fade.Opacity == 1f, 2f));
            Assert.Equal("Valve check", EchoExplore.multiplayer.SharedScenarioLoadInfo.scenarioTitle);
            Assert.True(EngineLoop.RunUntil(() =>
            {
                // Samples loadingProgress every frame and records only changed values, until two
                // scenes are loaded.
                if (progress.Count == 0 || progress[^1] != loader.loadingProgress) progress.Add(loader.loadingProgress);
                return SceneManager.sceneCount == 2;
            }, 5f));

            Assert.Equal(new[] { "warehouse", "warehouse_interactables" }, new[] { SceneManager.GetSceneAt(0).name, SceneManager.GetSceneAt(1).name });
            Assert.True(progress.Count > 2);
            // SortedSet sorts and drops duplicates, so equality means progress only ever rose.
            Assert.Equal(progress, new SortedSet<float>(progress));
            Assert.EndsWith("%", loader.loadingProgressSize);
            // The three state changes must arrive in this order, after which the fade returns to
            // transparent.
            Assert.True(EngineLoop.RunUntil(() => states.Count == 3, 1f));
            Assert.Equal(new[] { ExploreState.LOADING_SCENARIO, ExploreState.LOADED_SCENARIO, ExploreState.FINISHED_LOADING_SCENARIO }, states);
            Assert.True(EngineLoop.RunUntil(() => EchoExplore.screen.Fade.Opacity == 0f, 2f));
        }
    }
}
