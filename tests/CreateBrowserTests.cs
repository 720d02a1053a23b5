/*
 * UI tests for the Create app's media browser and scenario browser. Each test starts Create,
 * builds the panel by hand from objects and prefabs whose serialized fields are set by name
 * through Add and Set, activates the menu, and then drives the panel through public methods,
 * toggles, clicks and FileDialog.Choose. Results are read back from the built rows, the popup's
 * texts and Backend.Data, so the checks cover what the UI shows and what the backend stores. Popup
 * and preview texts are compared with field names such as _popupUploadTitle after SetTexts has
 * filled the components. The fields _popup and _rows are shared by the builders and helpers, so a
 * test must build its panel before calling MediaRows, ScenarioRows, Select or WaitForPopupToClose.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.Backend;
using Echo.Create.UI;
using Echo.UI;
using Newtonsoft.Json.Linq;
using OpenAI;
using OpenAI.Assistants;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using WebGL;
using Xunit;

namespace Echo.Tests
{
    /// <summary>
    /// Test names start with the K-numbered requirement they cover; media tests and scenario tests
    /// share the popup and row fields.
    /// </summary>
    public class CreateBrowserTests : CreateTest
    {
        /// <summary>
        /// The popup of whichever panel the current test built; popup text checks and the close
        /// wait both read it.
        /// </summary>
        private Popup _popup;
        /// <summary>
        /// The content transform of the list the test built; the row helpers enumerate its children
        /// in display order.
        /// </summary>
        private Transform _rows;
        /// <summary>
        /// The preview text shows a message when nothing is selected and a video's name when a
        /// video row is selected.
        /// </summary>
        private TMP_Text _previewText;
        /// <summary>
        /// The preview image is shown only for image rows.
        /// </summary>
        private Image _previewImage;

        /// <summary>The media browser panel (closed, as the scene holds it) with its own popup.</summary>
        private CreateMediaBrowserUIManager NewMediaBrowser()
        {
            // Everything hangs under one menu object, which is activated only after every field
            // has been set.
            GameObject menu = NewObject("Menu");
            _popup = NewPopup(menu.transform);
            GameObject panel = NewObject("MediaBrowser", menu.transform);
            panel.AddComponent<CanvasGroup>();
            // allowSwitchOff lets every row toggle be off, so the list can open with nothing
            // selected.
            panel.AddComponent<ToggleGroup>().allowSwitchOff = true;
            GameObject scroll = NewUIObject("Scroll", panel.transform);
            _rows = NewUIObject("Content", scroll.transform).transform;
            // The row prefab carries the entry component with its toggle, title, type text and
            // delete button, which the delete test clicks by name.
            GameObject row = Prefab("MediaRow");
            Add<MediaBrowserEntry>(row, "toggle", row.AddComponent<Toggle>(), "_title", NewText("Title", row.transform), "_type", NewText("Type", row.transform),
                "_deleteButton", Child<Button>(row.transform, "Delete"));
            GameObject emptyRow = Prefab("EmptyRow");
            // Filler rows have no MediaBrowserEntry and alternate between the even and odd colors.
            Add<EmptyMediaBrowserEntry>(emptyRow, "_background", emptyRow.AddComponent<Image>(), "_evenColor", Color.white, "_oddColor", Color.black);
            _previewText = NewText("PreviewText", panel.transform);
            _previewImage = Child<Image>(panel.transform, "PreviewImage");
            // The upload popup is the same _popup the tests read, so upload, error and delete
            // messages all appear there.
            var browser = Add<CreateMediaBrowserUIManager>(panel, "_mediaBrowserEntry", row, "_emptyMediaBrowserEntry", emptyRow,
                "_mediaBrowserScrollList", Add<ScrollRect>(scroll, "content", _rows), "_previewText", _previewText, "_previewImage", _previewImage, "_uploadPopup", _popup);
            SetTexts(browser);
            menu.SetActive(true);
            return browser;
        }

        /// <summary>The titles of the shown media rows, "-" for a blank one.</summary>
        private string[] MediaRows()
        {
            EngineLoop.Step();
            // One engine step lets a rebuilt list appear first; filler rows have no
            // MediaBrowserEntry, so the null-conditional turns them into "-".
            return _rows.Cast<Transform>().Select(row => row.GetComponent<MediaBrowserEntry>()?.MediaBrowserEntryData.title ?? "-").ToArray();
        }

        /// <summary>
        /// Encodes a blank texture of the given size, so only the dimensions of the uploaded image
        /// matter.
        /// </summary>
        private static byte[] Png(int width, int height) => new Texture2D(width, height).EncodeToPNG();

        /// <summary>
        /// AddMediaFile opens the file picker and Choose answers it with the given name and bytes.
        /// </summary>
        private void Upload(CreateMediaBrowserUIManager browser, string fileName, byte[] data)
        {
            browser.AddMediaFile();
            FileDialog.Choose(fileName, data);
        }

        /// <summary>
        /// The upload and delete routines close the popup when they succeed, so this waits up to 30
        /// seconds for that.
        /// </summary>
        private void WaitForPopupToClose() => Assert.True(EngineLoop.RunUntil(() => !_popup.gameObject.activeSelf, 30f));

        /// <summary>
        /// Returns the names the backend holds for an image type, or an empty array when the type
        /// has none, so Single and Empty work either way.
        /// </summary>
        private JArray Stored(string type) => (JArray)Backend.Data["images"][type] ?? new JArray();

        [Fact]
        public void K7_UploadedImageIsListedSortedAndPreviewed()
        {
            JObject data = BackendServer.LoadSeed();
            // Two videos are seeded; clip.mp4 also gets a served file of 16 bytes.
            data["videos"]["UserUploadedVideo"] = new JArray("clip.mp4", "welcome.mp4");
            data["files"]["demo-organisation/videos/UserUploadedVideo/clip.mp4"] = new JObject { ["size"] = 16 };
            StartCreate(data);
            CreateMediaBrowserUIManager browser = NewMediaBrowser();

            browser.Open();
            // With two videos the list shows their rows followed by four filler rows.
            Assert.Equal(new[] { "clip.mp4", "welcome.mp4", "-", "-", "-", "-" }, MediaRows());
            Assert.Equal("_previewMessage", _previewText.text);
            Upload(browser, "photo.png", Png(600, 300));
            Assert.Equal(("_popupUploadTitle", "_popupUploadText"), (PopupText(_popup, "Title"), PopupText(_popup, "Body")));
            WaitForPopupToClose();

            // The new image is listed under its thumbnail name, photo.jpg, before the videos, and
            // one filler row gives way to it.
            Assert.Equal(new[] { "photo.jpg", "clip.mp4", "welcome.mp4", "-", "-", "-" }, MediaRows());
            // The original keeps its png name, while the thumbnail stored next to it is a jpg.
            Assert.Equal(("photo.png", "photo.jpg"), ((string)Stored("UserUploadedImage").Single(), (string)Stored("UserUploadedImage/Thumbnails").Single()));
            browser.SortMediaBrowserByTitle(true);
            // Sorting by title in ascending order places photo.jpg between the two videos.
            Assert.Equal(new[] { "clip.mp4", "photo.jpg", "welcome.mp4" }, MediaRows().Take(3));
            browser.SortMediaBrowserByType(true);
            // Sorting by type puts the image before both videos.
            Assert.Equal(new[] { "photo.jpg", "clip.mp4", "welcome.mp4" }, MediaRows().Take(3));
            _rows.GetChild(0).GetComponent<Toggle>().isOn = true;
            // The 600 by 300 upload previews as a 512 by 256 texture, the same 2:1 shape at width
            // 512, and the preview message clears.
            Assert.Equal((true, 512, 256, ""), (_previewImage.gameObject.activeSelf, _previewImage.sprite.texture.width, _previewImage.sprite.texture.height, _previewText.text));
            _rows.GetChild(1).GetComponent<Toggle>().isOn = true;
            // Selecting a video row hides the image and shows the file name as text.
            Assert.Equal((false, "clip.mp4"), (_previewImage.gameObject.activeSelf, _previewText.text));
        }

        [Fact]
        public void K7_UploadRefusesLargeImagesAndNamesWithSpacesAndTakesJpegInAnyCase()
        {
            StartCreate();
            CreateMediaBrowserUIManager browser = NewMediaBrowser();
            browser.Open();

            // 11 MB exceeds the upload limit, which produces the size error.
            Upload(browser, "big.png", new byte[11 * 1024 * 1024]);
            Assert.Equal(("_popupErrorTitle", "_popupSizeErrorText"), (PopupText(_popup, "Title"), PopupText(_popup, "Body")));
            // The same size error for "big.JPEG" shows that the upper-case extension is accepted
            // and the file is then checked for size.
            Upload(browser, "big.JPEG", new byte[11 * 1024 * 1024]);
            Assert.Equal("_popupSizeErrorText", PopupText(_popup, "Body"));
            // A space in the file name gives the name error, even for a small valid image.
            Upload(browser, "my photo.png", Png(4, 4));
            Assert.Equal("_popupNameErrorText", PopupText(_popup, "Body"));
            // An upload with null data changes nothing: after a second the previous name error is
            // still shown and nothing has been stored.
            Upload(browser, "ignored.png", null);
            EngineLoop.RunFor(1f);
            Assert.Equal("_popupNameErrorText", PopupText(_popup, "Body"));
            Assert.Empty(Stored("UserUploadedImage"));
            Upload(browser, "Photo.JPEG", Png(8, 8));
            WaitForPopupToClose();
            // The stored original keeps its upper-case name and extension, while the thumbnail
            // becomes Photo.jpg.
            Assert.Equal(("Photo.JPEG", "Photo.jpg"), ((string)Stored("UserUploadedImage").Single(), (string)Stored("UserUploadedImage/Thumbnails").Single()));
        }

        [Fact]
        public void K7_DeleteAsksThenRemovesTheImageEverywhere()
        {
            StartCreate();
            CreateMediaBrowserUIManager browser = NewMediaBrowser();
            browser.Open();
            Upload(browser, "photo.png", Png(8, 8));
            WaitForPopupToClose();

            // The delete button only opens a confirmation; nothing is removed until Confirm is
            // clicked.
            Click(_rows.GetChild(0).Find("Delete"));
            Assert.Equal(("_popupDeleteTitle", "_popupDeleteText"), (PopupText(_popup, "Title"), PopupText(_popup, "Body")));
            Click(_popup, "Confirm");
            // The popup stays open and changes its body to the deleted message when the routine
            // ends, so the wait watches the text rather than the popup closing.
            Assert.True(EngineLoop.RunUntil(() => PopupText(_popup, "Body") == "_popupDeletedText", 30f));

            Assert.Equal(new[] { "welcome.mp4", "-", "-", "-", "-" }, MediaRows());
            Assert.Empty(Stored("UserUploadedImage").Concat(Stored("UserUploadedImage/Thumbnails")));
            // The deleted image must be gone from the backend lists and also from the local cache
            // of originals and thumbnails.
            Assert.Empty(EchoCreate.images.GetCachedFileNames(ImageType.UserUploadedImage).Concat(EchoCreate.images.GetCachedThumbnailNames(ImageType.UserUploadedImage)));
        }

        [Fact]
        public void K7_ImagesUploadedEarlierAreListed()
        {
            JObject data = BackendServer.LoadSeed();
            // An image and its thumbnail are seeded as if uploaded earlier, with PNG bytes served
            // as base64 for both files.
            data["images"]["UserUploadedImage"] = new JArray("plan.png");
            data["images"]["UserUploadedImage/Thumbnails"] = new JArray("plan.jpg");
            data["files"]["demo-organisation/images/UserUploadedImage/plan.png"] = new JObject { ["base64"] = System.Convert.ToBase64String(Png(8, 8)) };
            data["files"]["demo-organisation/images/UserUploadedImage/Thumbnails/plan.jpg"] = new JObject { ["base64"] = System.Convert.ToBase64String(Png(4, 4)) };
            StartCreate(data);
            CreateMediaBrowserUIManager browser = NewMediaBrowser();

            browser.Open();
            // The earlier image is listed by its thumbnail name, plan.jpg, ahead of the seeded
            // video.
            Assert.Equal(new[] { "plan.jpg", "welcome.mp4", "-", "-", "-", "-" }, MediaRows());
        }

        private ScenarioBrowserManager _browser;
        private CreateScenarioList _list;
        /// <summary>
        /// Tabs for live, concept and template scenarios, each of which filters the list when it
        /// turns on.
        /// </summary>
        private Toggle _liveTab, _conceptTab, _templateTab;
        /// <summary>
        /// The add-scenario wizard, the info panel of the selected scenario, and the indicator that
        /// is active while a refresh runs.
        /// </summary>
        private GameObject _wizard, _info, _busy;
        /// <summary>
        /// Names of the browser's UnityEvents in the order they fired.
        /// </summary>
        private readonly List<string> _events = new();

        /// <summary>
        /// Creates an event that records its name in _events when invoked.
        /// </summary>
        private UnityEvent Event(string name)
        {
            var unityEvent = new UnityEvent();
            unityEvent.AddListener(() => _events.Add(name));
            return unityEvent;
        }

        /// <summary>The scenario browser under the Create menu, with its tabs, list, info panel and the add-scenario wizard, filled once the menu opens.</summary>
        private void OpenScenarioBrowser()
        {
            GameObject menu = NewObject("Menu");
            _popup = NewPopup(menu.transform);
            // The menu manager takes the test popup as its default popup, and the scenario
            // actions' confirmations are read from it.
            Add<CreateMenuManager>(menu, "defaultPopup", _popup);
            GameObject screen = NewUIObject("Scenarios", menu.transform);
            var tabs = screen.AddComponent<ToggleGroup>();
            // Each tab is a child toggle in one group, so turning one on turns the others off.
            Toggle Tab(string name)
            {
                var tab = Child<Toggle>(screen.transform, name);
                tab.group = tabs;
                return tab;
            }
            (_liveTab, _conceptTab, _templateTab) = (Tab("Live"), Tab("Concept"), Tab("Template"));
            // The live tab starts on without notifying, so no filter runs before the list is
            // wired.
            _liveTab.SetIsOnWithoutNotify(true);

            GameObject listObject = NewUIObject("List", screen.transform);
            _rows = NewUIObject("Content", listObject.transform).transform;
            GameObject row = Prefab("ScenarioRow");
            Add<ScenarioListEntry>(row, "_toggle", row.AddComponent<Toggle>(), "_title", NewText("Title", row.transform), "_modelName", NewText("Model", row.transform),
                "_date", NewText("Date", row.transform), "_thumbnail", Child<RawImage>(row.transform, "Thumbnail"));
            // The loading indicator is a child of the list object.
            _list = Add<CreateScenarioList>(listObject, "_entryPrefab", row, "_content", _rows, "_loadingIndicator", NewUIObject("Loading", listObject.transform));
            var rowGroup = listObject.AddComponent<ToggleGroup>();
            // Rows share a toggle group that allows all rows to be off, so no scenario has to be
            // selected.
            rowGroup.allowSwitchOff = true;
            Set(_list, "_toggleGroup", rowGroup);
            // Each tab's value change drives its own filter on the list.
            _liveTab.onValueChanged.AddListener(_list.FilterScenarioListByLive);
            _conceptTab.onValueChanged.AddListener(_list.FilterScenarioListByConcept);
            _templateTab.onValueChanged.AddListener(_list.FilterScenarioListByTemplate);

            _info = NewObject("Info", screen.transform);
            // The interactable tile prefab has a Title text and a Thumbnail, which the info
            // panel's interactable list fills.
            GameObject tile = Prefab("InteractableTile");
            NewText("Title", tile.transform);
            Child<RawImage>(tile.transform, "Thumbnail");
            var info = Add<CreateScenarioInfo>(_info, "_titleInput", Child<TMP_InputField>(_info.transform, "TitleInput"), "_descriptionInput", Child<TMP_InputField>(_info.transform, "DescriptionInput"),
                "_modelName", NewText("Model", _info.transform), "_date", NewText("Date", _info.transform), "_thumbnail", Child<RawImage>(_info.transform, "Thumbnail"),
                "scenarioInteractablesList", Add<CreateScenarioInteractablesList>(NewUIObject("Interactables", _info.transform), "_tilePrefab", tile, "_content", NewUIObject("Tiles", _info.transform).transform));

            _wizard = NewObject("Wizard", menu.transform);
            GameObject modelTile = Prefab("ModelTile");
            var tileComponent = Add<CreateModelTile>(modelTile, "modelTitle", NewText("Title", modelTile.transform), "modelThumbnail", Child<RawImage>(modelTile.transform, "Thumbnail"),
                "modelToggle", modelTile.AddComponent<Toggle>());
            tileComponent.modelToggle.onValueChanged.AddListener(tileComponent.SelectModel);
            Add<AddScenarioWizard>(_wizard, "_modelTilePrefab", modelTile, "_modelTileParent", NewUIObject("Tiles", _wizard.transform).transform, "_modelToggleGroup", _wizard.AddComponent<ToggleGroup>());
            UnityEvent add = Event("add");
            // Adding a scenario records "add" and also shows the wizard, which the model tile test
            // relies on.
            add.AddListener(() => _wizard.SetActive(true));

            _busy = NewObject("Busy", screen.transform);
            // The refresh button feedback owns _busy, which a test checks is active during a
            // reload and inactive afterwards.
            _browser = Add<ScenarioBrowserManager>(screen, "_scenarioList", _list, "_conceptToggle", _conceptTab, "_templateToggle", _templateTab, "_liveToggle", _liveTab,
                "_noScenarioObject", NewUIObject("NoScenario", screen.transform), "scenarioInfo", info, "_onAddScenario", add, "_onEditScenario", Event("edit"),
                "_refreshButtonFeedback", Add<ButtonFeedback>(screen, "_button", Child<Button>(screen.transform, "Refresh"), "_busyIndicator", _busy));
            SetTexts(_browser);
            // These suffixes are appended to the titles of copies and templates, as in "Loading
            // dock (copy)".
            Set(_browser, "_formatCopy", Text(" (copy)"), "_formatTemplate", Text(" (template)"));
            Set(_list, "_browser", _browser);
            menu.SetActive(true);
            // One step after activation, then the list is filled explicitly from the loaded
            // scenarios.
            EngineLoop.Step();
            _browser.InitializeScenarioList();
        }

        private string[] ScenarioRows()
        {
            EngineLoop.Step();
            // Reads each row's Title text in list order after a step, so a rebuilt list is read.
            return _rows.Cast<Transform>().Select(row => row.Find("Title").GetComponent<TMP_Text>().text).ToArray();
        }

        private string InfoTitle => _info.transform.Find("TitleInput").GetComponent<TMP_InputField>().text;

        /// <summary>
        /// Single throws unless exactly one visible row has the title, so the right tab must be on
        /// first.
        /// </summary>
        private void Select(string title)
        {
            EngineLoop.Step();
            _rows.Cast<Transform>().Single(row => row.Find("Title").GetComponent<TMP_Text>().text == title).GetComponent<Toggle>().isOn = true;
        }

        /// <summary>Confirms the action's popup and waits until its routine is done and the popup closed.</summary>
        private void Confirm()
        {
            Click(_popup, "Confirm");
            WaitForPopupToClose();
        }

        /// <summary>
        /// Finds a scenario entry in a backend list by its identifier, or returns null, which tests
        /// use to show removal.
        /// </summary>
        private JObject Scenario(string list, string identifier) => (JObject)Backend.Data[list].FirstOrDefault(s => (string)s["scenarioIdentifier"] == identifier);

        [Fact]
        public void K8_BrowserListsScenariosAndPublishesAConcept()
        {
            StartCreate();
            OpenScenarioBrowser();

            // Only the published seed scenario shows under the live tab, which starts on.
            Assert.Equal(new[] { "Valve check" }, ScenarioRows());
            _conceptTab.isOn = true;
            Assert.Equal(new[] { "Loading bay" }, ScenarioRows());
            Select("Loading bay");
            Assert.Equal(("Loading bay", "Warehouse (2D)"), (InfoTitle, _info.transform.Find("Model").GetComponent<TMP_Text>().text));
            _browser.EditScenario();
            Click(_popup, "Confirm");
            // Confirming the edit raises the edit event once and makes the chosen concept the
            // selected scenario.
            Assert.Equal(("edit", "loading-bay"), (_events.Single(), EchoCreate.scenarios.SelectedScenario.scenarioIdentifier));

            _browser.ActivateScenario();
            // The first confirmation leads to a warning that the scenario is empty, and Confirm
            // below accepts it and publishes.
            Click(_popup, "Confirm");
            Assert.Equal("_popupWarningEmptyText", PopupText(_popup, "Body"));
            Confirm();

            Assert.True((bool)Scenario("scenarios", "loading-bay")["published"]);
            Assert.True(_liveTab.isOn);
            // After publishing, the browser switches to the live tab, lists the scenario there and
            // keeps it in the info panel.
            Assert.Equal(new[] { "Valve check", "Loading bay" }, ScenarioRows());
            Assert.Equal("Loading bay", InfoTitle);
        }

        /// <summary>
        /// Setting text alone does not raise onEndEdit, so the handler that uploads the change is
        /// invoked by hand.
        /// </summary>
        private void Edit(string field, string text)
        {
            var input = _info.transform.Find(field).GetComponent<TMP_InputField>();
            input.text = text;
            input.onEndEdit.Invoke(text);
        }

        [Fact]
        public void K8_RenameDescribeAndDuplicateUploadTheConcept()
        {
            JObject data = BackendServer.LoadSeed();
            ((JArray)data["scenarioCreationData"]).Add(new JObject { ["scenarioIdentifier"] = "loading-bay" });
            StartCreate(data);
            OpenScenarioBrowser();
            _conceptTab.isOn = true;
            Select("Loading bay");

            // Renaming to a title that already exists raises a duplicate warning, and Cancel puts
            // the old title back.
            Edit("TitleInput", "Valve check");
            Assert.Equal("_popupWarningDuplicateScenarioText", PopupText(_popup, "Body"));
            Click(_popup, "Cancel");
            Assert.Equal("Loading bay", InfoTitle);
            Edit("TitleInput", "Loading dock");
            // A valid rename uploads the concept and closes the popup; the same happens for the
            // description.
            WaitForPopupToClose();
            Edit("DescriptionInput", "Trucks come in here.");
            WaitForPopupToClose();
            JToken meta = Scenario("scenarios", "loading-bay")["scenarioContent"]["meta"];
            Assert.Equal(("Loading dock", "Trucks come in here.", "Loading dock"), ((string)meta["title"], (string)meta["description"], InfoTitle));

            _browser.DuplicateScenario();
            Confirm();
            JObject copy = (JObject)Backend.Data["scenarios"].Single(s => (string)s["scenarioContent"]["meta"]["title"] == "Loading dock (copy)");
            // The copy gets a new 32-character identifier, and the creation data is duplicated
            // under that identifier.
            Assert.Equal(32, ((string)copy["scenarioIdentifier"]).Length);
            Assert.Contains(Backend.Data["scenarioCreationData"], c => (string)c["scenarioIdentifier"] == (string)copy["scenarioIdentifier"]);
            Assert.Equal(new[] { "Loading dock", "Loading dock (copy)" }, ScenarioRows());
        }

        [Fact]
        public void K8_CopyOfALiveScenarioIsAConceptAndDeletesShowTheConceptTab()
        {
            StartCreate();
            OpenScenarioBrowser();
            Select("Valve check");

            _browser.DuplicateScenario();
            Confirm();
            // A copy of a live scenario is stored unpublished and listed under the concept tab,
            // which the browser switches to.
            Assert.False((bool)Backend.Data["scenarios"].Single(s => (string)s["scenarioContent"]["meta"]["title"] == "Valve check (copy)")["published"]);
            Assert.Equal((true, false), (_conceptTab.isOn, _liveTab.isOn));
            Assert.Equal(new[] { "Loading bay", "Valve check (copy)" }, ScenarioRows());
            _liveTab.isOn = true;
            Select("Valve check");
            // Deleting a live scenario also leaves the concept tab on.
            _browser.DeleteScenario();
            Confirm();
            Assert.Equal((true, false), (_conceptTab.isOn, _liveTab.isOn));
        }

        [Fact]
        public void K8_TemplateOfALiveScenarioDeactivatesToAConcept()
        {
            StartCreate();
            OpenScenarioBrowser();
            Select("Valve check");

            _browser.TemplateScenario();
            Confirm();
            _browser.DeactivateScenario();
            Confirm();
            // After templating and then deactivating, no template remains and the scenario itself
            // is unpublished.
            Assert.Equal((null, false), (Scenario("templates", "valve-check"), (bool)Scenario("scenarios", "valve-check")["published"]));
        }

        [Fact]
        public void K8_TemplateUnpublishDeleteAndRefresh()
        {
            JObject data = BackendServer.LoadSeed();
            // Creates an assistant named Sam and links it to the character sam, so the delete
            // below can be checked against it.
            string assistant = new OpenAIClient(new OpenAIAuthentication("sk")).AssistantsEndpoint.CreateAssistantAsync(new CreateAssistantRequest(name: "Sam")).Result.Id;
            data["aiAssistants"] = new JArray(new JObject { ["characterIdentifier"] = "sam", ["assistantId"] = assistant });
            StartCreate(data);
            OpenScenarioBrowser();
            _conceptTab.isOn = true;

            Select("Loading bay");
            _browser.TemplateScenario();
            // Making a template from this concept only shows the template warning, and the test
            // moves on without confirming.
            Click(_popup, "Confirm");
            Assert.Equal("_popupWarningTemplateText", PopupText(_popup, "Body"));
            _liveTab.isOn = true;
            Select("Valve check");
            _browser.DeactivateScenario();
            Confirm();
            // Deactivating moves the scenario out of live and turns the concept tab on.
            Assert.Equal((false, true), ((bool)Scenario("scenarios", "valve-check")["published"], _conceptTab.isOn));
            _browser.TemplateScenario();
            Confirm();
            // Templating removes the scenario from the scenarios list and stores it as a template
            // with the template suffix, then switches to the template tab.
            Assert.Equal((null, "Valve check (template)"), (Scenario("scenarios", "valve-check"), (string)Scenario("templates", "valve-check")["scenarioContent"]["meta"]["title"]));
            Assert.True(_templateTab.isOn);
            Assert.Equal(new[] { "Valve check (template)" }, ScenarioRows());

            _browser.DeactivateScenario();
            Confirm();
            // Deactivating a template removes it from templates and returns to the concept tab.
            Assert.Equal((null, true), (Scenario("templates", "valve-check"), _conceptTab.isOn));
            Select("Valve check (template)");
            _browser.DeleteScenario();
            Confirm();
            // Deleting removes the scenario and every creation data entry of the seed.
            Assert.Equal((null, 0), (Scenario("scenarios", "valve-check"), Backend.Data["scenarioCreationData"].Count()));
            // A second deletion of the linked assistant is expected to report false.
            Assert.False(new OpenAIClient(new OpenAIAuthentication("sk")).AssistantsEndpoint.DeleteAssistantAsync(assistant).Result);
            // The info panel hides once its scenario is gone.
            Assert.False(_info.activeSelf);
            Assert.Equal(new[] { "Loading bay" }, ScenarioRows());

            ((JArray)Backend.Data["scenarios"]).Add(JObject.FromObject(new { scenarioIdentifier = "new", modelIdentifier = "warehouse", lastUpdated = "02-01-2027 10:00", scenarioContent = new { meta = new { title = "New one" } } }));
            // A scenario added straight to the backend appears only after a reload, which shows
            // the busy indicator while it runs.
            _browser.ReloadScenarioList();
            Assert.True(_busy.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => !_busy.activeSelf, 30f));
            Assert.Equal(new[] { "Loading bay", "New one" }, ScenarioRows());
        }

        [Fact]
        public void K8_TemplatesAreListedWithNoScenarios()
        {
            JObject data = BackendServer.LoadSeed();
            // The seed scenarios are moved to templates, leaving the scenarios list empty.
            data["templates"] = data["scenarios"];
            data["scenarios"] = new JArray();
            StartCreate(data);
            OpenScenarioBrowser();

            _templateTab.isOn = true;
            // Both templates are listed even though there are no scenarios.
            Assert.Equal(new[] { "Valve check", "Loading bay" }, ScenarioRows());
        }

        [Fact]
        public void K9_ModelTileChoosesTheAddedScenariosModel()
        {
            StartCreate();
            OpenScenarioBrowser();

            _browser.AddScenario();
            // Confirming the add shows the wizard with one tile per loaded model.
            Click(_popup, "Confirm");

            CreateModelTile[] tiles = _wizard.GetComponentsInChildren<CreateModelTile>();
            Assert.Equal(new[] { "Warehouse", "Warehouse (2D)" }, tiles.Select(t => t.modelTitle.text));
            tiles[1].modelToggle.isOn = true;
            // Turning a model tile on sets the wizard's model identifier to that tile's model, and
            // a later choice replaces it.
            Assert.Equal("warehouse-2d", _wizard.GetComponent<AddScenarioWizard>().ScenarioModelIdentifier);
            tiles[0].modelToggle.isOn = true;
            Assert.Equal("warehouse", _wizard.GetComponent<AddScenarioWizard>().ScenarioModelIdentifier);
        }
    }
}
