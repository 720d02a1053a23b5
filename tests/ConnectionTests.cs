/*
 * Tests the start-screen connection check. BuildScreen assembles a menu with its default popup
 * and, below it, a ConnectionUIManager or subclass whose serialized fields are set by name. Its
 * success and failure UnityEvents are counted in _successes and _failures. Each test calls
 * CheckConnection and pumps frames until the status text, the popup or a counter changes. The
 * cases are a matching version, a differing backend version, no backend and the VR version gate. A
 * last test checks the version comparison helper on its own.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class ConnectionTests : EngineTest
    {
        private TMP_Text _status;
        private Popup _popup;
        private int _successes;
        private int _failures;

        /// <summary>The start screen: a menu with its popup and the connection check under it.</summary>
        private T BuildScreen<T>(params object[] extraFields) where T : ConnectionUIManager
        {
            GameObject menu = NewObject("Menu");
            _popup = NewPopup(menu.transform);
            Add<ExploreMenuManager>(menu, "defaultPopup", _popup);

            GameObject screen = NewObject("Connection", menu.transform);
            _status = NewText("Status", screen.transform);
            var success = new UnityEvent();
            success.AddListener(() => _successes++);
            var failure = new UnityEvent();
            failure.AddListener(() => _failures++);
            object[] fields =
            {
                "connectionCheckStatusText", _status, "connectionChecking", new LocalizedString("UI", "checking"),
                "connectionSuccess", new LocalizedString("UI", "connected"), "connectionFailure", new LocalizedString("UI", "offline"),
                "_newVersionAvailableTitle", new LocalizedString("UI", "new version"), "_newVersionAvailableText", new LocalizedString("UI", "please update"),
                "offlinePopupTitle", new LocalizedString("UI", "no connection"), "offlinePopupText", new LocalizedString("UI", "try later"),
                "onConnectionCheckSuccess", success, "onConnectionCheckFail", failure,
            };
            var manager = Add<T>(screen, fields);
            for (int i = 0; i < extraFields.Length; i += 2) EngineLoop.SetSerializedField(manager, (string)extraFields[i], extraFields[i + 1]);
            menu.SetActive(true);
            screen.SetActive(true);
            return manager;
        }

        private void ClickConfirm() => Click(_popup, "Confirm");

        [Fact]
        public void F8_ConnectionCheckPassesWhenTheVersionMatches()
        {
            StartApp(EchoAppType.EXPLORE);
            ConnectionUIManager manager = BuildScreen<ConnectionUIManager>();
            // The status already reads "checking" once the screen is active, before any check
            // runs.
            Assert.Equal("checking", _status.text);

            manager.CheckConnection();

            Assert.True(EngineLoop.RunUntil(() => _successes == 1, 5f));
            Assert.Equal("connected", _status.text);
            Assert.True(EchoApp.GetSharedSystem<ConnectionSystem>().HasConnection);
            Assert.False(_popup.gameObject.activeSelf);
        }

        [Fact]
        public void F8_NewerVersionClearsTheCacheAndSendsTheUserToTheDownload()
        {
            StartApp(EchoAppType.EXPLORE);
            // The backend reports version 2.0, which differs from the app. The check therefore
            // deletes the cache root, shows the new-version popup, and on confirm opens the
            // download page and quits, raising neither event.
            Backend.Data["appVersion"] = "2.0";
            Directory.CreateDirectory(CacheSystem.CacheRoot);
            ConnectionUIManager manager = BuildScreen<ConnectionUIManager>();

            manager.CheckConnection();

            Assert.True(EngineLoop.RunUntil(() => _popup.gameObject.activeSelf, 5f));
            Assert.Equal("new version", PopupText(_popup, "Title"));
            Assert.False(Directory.Exists(CacheSystem.CacheRoot));
            ClickConfirm();
            Assert.Equal("https://www.downloads.example/download", Application.LastOpenedUrl);
            Assert.True(Application.HasQuit);
            Assert.Equal(0, _successes + _failures);
        }

        [Fact]
        public void F8_OfflineShowsThePopupThenFails()
        {
            StartApp(EchoAppType.EXPLORE);
            // With the Backend disposed there is no server. The failure event fires only after the
            // offline popup is confirmed.
            Backend.Dispose();
            GameObject badge = NewObject("Offline");
            var image = badge.AddComponent<Image>();
            badge.AddComponent<OfflineIndicator>();
            ConnectionUIManager manager = BuildScreen<ConnectionUIManager>();

            manager.CheckConnection();

            Assert.True(EngineLoop.RunUntil(() => _popup.gameObject.activeSelf, 5f));
            Assert.Equal(("offline", "no connection"), (_status.text, PopupText(_popup, "Title")));
            Assert.Equal(0, _failures);
            ClickConfirm();
            Assert.Equal(1, _failures);
            // The OfflineIndicator's image is enabled once its badge is activated.
            badge.SetActive(true);
            Assert.True(image.enabled);
        }

        [Fact]
        public void F8_VRVersionGateOnlyQuits()
        {
            StartApp(EchoAppType.EXPLORE);
            // The VR subclass uses its own window, buttons and description instead of the popup.
            // Its confirm button quits without opening a URL.
            Backend.Data["appVersion"] = "0.9";
            var window = new GameObject("Window");
            window.SetActive(false);
            var buttons = new GameObject("Buttons");
            buttons.SetActive(false);
            var confirm = new GameObject("Quit").AddComponent<Button>();
            TMP_Text description = new GameObject("Description").AddComponent<TextMeshProUGUI>();
            ConnectionUIManager manager = BuildScreen<ExploreVRConnectionUIManager>("_popupWindowObject", window, "_popupButtonsObject", buttons,
                "_popupConfirmButton", confirm, "_popupDescriptionText", description);

            manager.CheckConnection();

            Assert.True(EngineLoop.RunUntil(() => window.activeSelf, 5f));
            Assert.True(buttons.activeSelf);
            Assert.Equal("please update", description.text);
            confirm.onClick.Invoke();
            Assert.True(Application.HasQuit);
            Assert.Null(Application.LastOpenedUrl);
        }

        [Fact]
        public void F8_VersionsCompareByTheirNumbers()
        {
            // "1.2" equals " 1.2.0 ", so spaces and a trailing zero part are ignored. An extra
            // non-zero part or a "-beta" suffix makes the versions differ.
            Assert.True(Echo.Shared.StringUtility.AreEqualVersions("1.2", " 1.2.0 "));
            Assert.False(Echo.Shared.StringUtility.AreEqualVersions("1.2.1", "1.2"));
            Assert.False(Echo.Shared.StringUtility.AreEqualVersions("1.2-beta", "1.2"));
        }
    }
}
