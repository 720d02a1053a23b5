/*
 * Tests the Create editor by building it by hand from GameObjects: OpenEditor assembles the node
 * graph, the library side panel, its browser and the media browser, and wires their private fields
 * through the Add and Set helpers. Each editor test first starts the app with seed data, sometimes
 * edited as JSON first, then calls OpenEditor, which needs a loaded scenario to select. Tests
 * drive the UI by setting toggles, clicking and calling methods directly, and step the engine loop
 * so deferred work runs. Assertions read visible row texts, page titles, and the relation data the
 * node editor's builder holds. The value field tests skip OpenEditor and use NewField, which
 * reports values into _values.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.AI;
using Echo.Backend;
using Echo.Create.UI;
using Echo.Scenario;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    /// <summary>
    /// Each test builds its own scene, and xUnit makes a new instance per test, so the fields below
    /// and _values start fresh every time.
    /// </summary>
    public class CreateEditorTests : CreateTest
    {
        /// <summary>
        /// Set by OpenEditor; tests that only build a field with NewField leave these fields null.
        /// </summary>
        private GameObject _editorObject;
        private ScenarioEditorUIManager _editor;
        private CreateLibraryUIManager _library;
        private CreateLibraryBrowser _browser;
        private Transform _rows;
        private Popup _popup;
        private GameObject _noSelection;
        private CreateInformationPage _characterPage;
        private TMP_Text _groupTitle;
        private RawImage _searchImage;
        private Toggle _imageToggle;
        private CreateMediaBrowserUIManager _mediaBrowser;
        /// <summary>
        /// Receives, in order, each string the field from NewField reports through its value event;
        /// the K5 tests assert on this sequence, so setting up a field must not add to it.
        /// </summary>
        private readonly List<string> _values = new();

        /// <summary>The editor under the Create menu with the library's side panel, as the scene holds it; it opens on the selected scenario.</summary>
        private void OpenEditor()
        {
            // The editor opens on the selected scenario, so this runs first; it indexes the loaded
            // scenarios at zero, so StartCreate must have loaded at least one.
            EchoCreate.scenarios.SetSelectedScenario(EchoCreate.scenarios.GetLoadedScenarios()[0]);
            GameObject menu = NewObject("Menu");
            // The popup is the menu's default popup, which is where K4 finds the node removal
            // confirmation with its Cancel and Confirm buttons.
            _popup = NewPopup(menu.transform);
            Add<CreateMenuManager>(menu, "defaultPopup", _popup);
            _editorObject = NewUIObject("Editor", menu.transform);
            // With a scale factor of 2, screen-space drag deltas are not node units: in K4 the
            // delta (74, -24) leaves the node at (25, 0).
            _editorObject.AddComponent<Canvas>().scaleFactor = 2f;
            GameObject nodePrefab = Prefab("Node");
            // The node prefab gets a right-side connector so relations whose parentConnector is
            // RIGHT, as Link builds them, attach to it.
            Add<CreateRelationConnector>(NewUIObject("Right", nodePrefab.transform), "_side", ConnectorSide.RIGHT);
            // The Remove child is the button K4 expects to turn active on selection; the two Text
            // keys give the removal popup its title and body, and K4 reads back "remove_title".
            Add<CreateNode>(nodePrefab, "_removeButton", NewUIObject("Remove", nodePrefab.transform), "_toggle", nodePrefab.AddComponent<Toggle>(),
                "_removalPopupTitle", Text("remove_title"), "_removalPopupText", Text("remove_text"));
            GameObject media = NewObject("MediaBrowser", menu.transform);
            media.AddComponent<CanvasGroup>();
            // fullListCount starts at 0 so the media list begins empty; the relation media test
            // checks this object turns active when a value field's Media button is clicked.
            _mediaBrowser = Add<CreateMediaBrowserUIManager>(media, "_mediaBrowserScrollList", Add<ScrollRect>(NewUIObject("Scroll", media.transform), "content", NewUIObject("Content", media.transform).transform),
                "_previewText", NewText("Preview", media.transform), "_previewImage", Child<Image>(media.transform, "PreviewImage"), "fullListCount", 0);
            SetTexts(_mediaBrowser);
            var characters = ScriptableObject.CreateInstance<AICharacterSet>();
            // Only this one character type gets a display name; K1 and the character list in K2
            // show every other type titled by its enum name, such as Male_Business_0148.
            Set(characters, "_configurations", new[] { new AICharacterConfiguration { type = AICharacterType.Female_Casual_0185, displayName = "Anna" } });
            var nodeEditor = Add<CreateNodeEditor>(_editorObject, "_nodePrefab", nodePrefab.GetComponent<CreateNode>());
            // The data entry manager, media browser, node editor and relation editor hang off one
            // manager; the relation editor gets the same node editor so both work on one graph and
            // one builder.
            _editor = Add<ScenarioEditorUIManager>(_editorObject, "_dataEntries", Add<CreateDataEntryManager>(_editorObject, "_characters", characters), "_mediaBrowser", _mediaBrowser,
                "_toggleGroup", _editorObject.AddComponent<ToggleGroup>(), "_nodeEditor", nodeEditor,
                "_relationEditor", Add<CreateRelationEditor>(_editorObject, "_nodeEditor", nodeEditor));

            GameObject library = NewUIObject("Library", _editorObject.transform);
            _noSelection = NewUIObject("NoSelection", library.transform);
            // Builds a side page under the library, linking it back to the editor and giving it
            // the "Title" text that TitleOf later reads.
            T Page<T>(string name) where T : CreateInformationPage
            {
                GameObject page = NewObject(name, library.transform);
                return Add<T>(page, "_scenarioEditorUIManager", _editor, "_title", NewText("Title", page.transform));
            }
            _characterPage = Page<CreateCharacterInformationPage>("CharacterPage");
            _library = Add<CreateLibraryUIManager>(library, "_noSelectionPage", _noSelection, "_InteractablePage", Page<CreateInteractableInformationPage>("InteractablePage"),
                "_characterPage", _characterPage, "_relationLinkPage", Page<RelationLinkInformationPage>("RelationLinkPage"));
            // The relation link page needs a relation row prefab and a list to hold rows, or
            // selecting a relation link node would have nowhere to show its relations.
            Set(_library.RelationLinkPage, "_relationEntryPrefab", RelationPrefab(), "_relationsList", NewUIObject("Relations", _library.RelationLinkPage.transform).transform);
            // The RawImage sits in a child of "ImageSearch"; that parent later receives the
            // ImageSearch component so turning the image toggle on fills this image.
            _searchImage = Child<RawImage>(NewUIObject("ImageSearch", library.transform).transform, "Image");

            GameObject browser = NewObject("Browser", library.transform);
            GameObject scroll = NewUIObject("Scroll", browser.transform);
            // _rows is the scroll content whose children Shown reads; the browser adds group,
            // entry and empty rows here.
            _rows = Child<VerticalLayoutGroup>(scroll.transform, "Content").transform;
            GameObject groupRow = Prefab("GroupRow");
            Add<InteractableGroupListEntry>(groupRow, "_title", NewText("Title", groupRow.transform), "_button", groupRow.AddComponent<Button>());
            GameObject entryRow = Prefab("EntryRow");
            entryRow.AddComponent<LayoutElement>();
            // Entry rows carry a thumbnail and a "Highlight" object; K2 checks the highlight turns
            // active when the browser scrolls to an entry.
            Add<DraggableLibraryListEntry>(entryRow, "_title", NewText("Title", entryRow.transform), "_thumbnail", Child<RawImage>(entryRow.transform, "Thumbnail"),
                "_selectedHighlight", NewObject("Highlight", entryRow.transform));
            GameObject emptyRow = Prefab("EmptyRow");
            // Empty rows have no text component, so Shown reports each as "-", which is what
            // Padded fills with.
            emptyRow.AddComponent<EmptyLibraryListEntry>();
            GameObject options = NewUIObject("Options", browser.transform);
            _imageToggle = Child<Toggle>(options.transform, "ImageSearch");
            _groupTitle = NewText("GroupTitle", browser.transform);
            // Gives the browser its three row prefabs, navigation and option sections, scroll
            // view, image search and links to both managers.
            _browser = Add<CreateLibraryBrowser>(browser, "_interactableGroupListEntryPrefab", groupRow, "_libraryListEntryPrefab", entryRow, "_emptyLibraryListEntryPrefab", emptyRow,
                "_navigationSection", NewUIObject("Navigation", browser.transform), "_selectedInteractableGroupTitle", _groupTitle,
                "_scrollView", Add<ScrollRect>(scroll, "content", _rows, "viewport", NewUIObject("Viewport", scroll.transform).transform),
                "_optionsSection", options, "_imageSearchToggle", _imageToggle, "_libraryUIManager", _library, "_scenarioEditorUIManager", _editor,
                "_imageSearch", Add<ImageSearch>(_searchImage.transform.parent.gameObject, "_image", _searchImage));
            // The library and browser refer to each other, so these back references are set after
            // both exist.
            Set(_library, "_browser", _browser);
            Set(_editor, "_libraryUIManager", _library);
            // Activating the menu wakes every component built above at once, and one loop step
            // lets work queued on activation run before tests act.
            menu.SetActive(true);
            EngineLoop.Step();
        }

        /// <summary>The texts of the shown rows of the library, "-" for a blank one.</summary>
        private string[] Shown()
        {
            // Steps first so rows rebuilt by the previous call are in place; only active rows
            // count, and a row with no text shows as "-".
            EngineLoop.Step();
            return _rows.Cast<Transform>().Where(row => row.gameObject.activeSelf).Select(row => row.GetComponentInChildren<TMP_Text>()?.text ?? "-").ToArray();
        }

        /// <summary>
        /// Relies on the "Title" child that Page and RelationPrefab both create; a missing child
        /// makes Find return null and this throws.
        /// </summary>
        private static string TitleOf(Component page) => page.transform.Find("Title").GetComponent<TMP_Text>().text;

        /// <summary>
        /// Pads to the 11 rows the browser shows: Padded("Process") gives "Process" and ten "-";
        /// more than 11 texts makes Repeat's count negative and it throws.
        /// </summary>
        private static string[] Padded(params string[] texts) => texts.Concat(Enumerable.Repeat("-", 11 - texts.Length)).ToArray();

        [Fact]
        public void K1_CatalogueHoldsToolsCharactersAndTheScenariosThings()
        {
            StartCreate();
            OpenEditor();
            CreateDataEntryManager entries = _editor.DataEntries;

            Assert.Equal("create_relation_link", entries.GetScenarioToolDataEntry(ScenarioTool.ADD_RELATION_LINK).title);
            Assert.Equal("Anna", entries.GetAICharacterDataEntry(AICharacterType.Female_Casual_0185).title);
            Assert.Equal("Male_Business_0148", entries.GetAICharacterDataEntry(AICharacterType.Male_Business_0148).title);
            Assert.Equal("Sam", entries.GetDataEntry("sam").title);
            Assert.Equal(("Valve", 1), (entries.GetDataEntry("valve-01").title, entries.GetDataEntry("valve-01").thumbnail.width));
            Assert.Null(entries.GetDataEntry("poster-01"));
        }

        [Fact]
        public void K2_LibraryListsGroupsOpensOneAndGoesBack()
        {
            StartCreate();
            OpenEditor();

            _library.OpenBrowserPage(true);

            Assert.Equal(Padded("Scenario Tools", "AI Characters", "Process"), Shown());
            Click(_rows.Find("Process"));
            Assert.Equal(Padded("Valve", "Warning lamp"), Shown());
            Assert.Equal("Process", _groupTitle.text);
            _browser.NavigateBack();
            Assert.Equal(Padded("Scenario Tools", "AI Characters", "Process"), Shown());
        }

        [Fact]
        public void K2_SearchShowsTheMatchesKeepingTheListPadded()
        {
            StartCreate();
            OpenEditor();
            _library.OpenBrowserPage(true);

            _browser.SortAndEnableItemsFromSearchQuery("proc");
            Assert.Equal(Padded("Process"), Shown());
            _browser.SortAndEnableItemsFromSearchQuery("proces");
            Assert.Equal(Padded("Process"), Shown());
            _browser.SortAndEnableItemsFromSearchQuery("");
            Assert.Equal(Padded("Scenario Tools", "AI Characters", "Process"), Shown());
            Click(_rows.Find("Process"));
            _browser.SortAndEnableItemsFromSearchQuery("va");
            _browser.SortAndEnableItemsFromSearchQuery("val");
            Assert.Equal(Padded("Valve"), Shown());
        }

        [Fact]
        public void K2_GroupsReopenInOrderWithTheirToolsCharactersImageAndScrollTarget()
        {
            JObject data = BackendServer.LoadSeed();
            data["interactableGroups"][0]["groupContent"] = JObject.FromObject(new { name = "Process", usesGroupImage = true, imageFileName = "valve.png" });
            StartCreate(data);
            OpenEditor();
            _library.OpenBrowserPage(true);

            // Opening, leaving and reopening the same group must give the same two rows, not
            // duplicated ones.
            _browser.NavigateToGroup(1);
            _browser.NavigateBack();
            _browser.NavigateToGroup(1);
            Assert.Equal(Padded("Valve", "Warning lamp"), Shown());
            Assert.True(_imageToggle.interactable);
            _imageToggle.isOn = true;
            Assert.Equal("valve.png", _searchImage.texture.name);
            // Scrolling towards the lamp's entry marks its row's highlight; the row is found among
            // active rows by name since inactive rows may share names.
            _browser.ScrollTowardsInteractableLibraryEntry((InteractableCreateDataEntry)_editor.DataEntries.GetDataEntry("lamp-01"));
            Assert.True(_rows.Cast<Transform>().Single(row => row.gameObject.activeSelf && row.name == "Warning lamp").Find("Highlight").gameObject.activeSelf);

            // Negative indices open the built-in lists: -2 the scenario tools, -3 the AI
            // characters, in the order asserted below.
            _browser.NavigateToGroup(-2);
            Assert.Equal(Padded("create_relation_link"), Shown());
            _browser.NavigateToGroup(-3);
            Assert.Equal(Padded("Anna", "Male_Casual_0103", "Female_Business_0211", "Male_Business_0148"), Shown());
        }

        /// <summary>
        /// Every link leaves its parent from the right connector, which matches the only connector
        /// the node prefab has.
        /// </summary>
        private static RelationCreationData Link(string parent, string child) => new() { parentIdentifier = parent, childIdentifier = child, parentConnector = (int)ConnectorSide.RIGHT };

        /// <summary>The seed, its first scenario holding the valve, the lamp and a relation link, with links from the valve and the relation link to the lamp.</summary>
        private static JObject GraphData()
        {
            JObject data = BackendServer.LoadSeed();
            // The first scenario holds the valve and lamp, and its creation data adds the relation
            // link node "link-1" plus two relations ending at the lamp.
            data["scenarios"][0]["scenarioContent"]["interactables"] = JArray.FromObject(new[] { new { interactableIdentifier = "valve-01" }, new { interactableIdentifier = "lamp-01" } });
            data["scenarioCreationData"][0]["scenarioContent"] = JObject.FromObject(new ScenarioCreationContent
            {
                spiders = { new SpiderData { spiderIdentifier = "link-1", spiderContent = new SpiderContent { title = "Lamp rules" } } },
                relations = { Link("valve-01", "lamp-01"), Link("link-1", "lamp-01") },
            });
            return data;
        }

        /// <summary>
        /// Single throws when no node or more than one carries the identifier, so a duplicated node
        /// fails the test here.
        /// </summary>
        private CreateNode NodeOf(string identifier) => _editorObject.GetComponentsInChildren<CreateNode>().Single(node => node.DataEntry.Identifier == identifier);

        [Fact]
        public void K3_SidePanelShowsThePageOfTheSelectedNodeOrTheBrowser()
        {
            StartCreate(GraphData());
            OpenEditor();

            // The graph's nodes come in this order: the relation link, the seed's character, then
            // the two interactables.
            Assert.Equal(new[] { "link-1", "sam", "valve-01", "lamp-01" }, _editorObject.GetComponentsInChildren<CreateNode>().Select(node => node.DataEntry.Identifier));
            // Turning a node's toggle on selects it; the side panel then hides the no-selection
            // page and shows the matching page with the entry's title.
            NodeOf("sam").GetComponent<Toggle>().isOn = true;
            Assert.Equal((false, true, "Sam"), (_noSelection.activeSelf, _characterPage.gameObject.activeSelf, TitleOf(_characterPage)));
            NodeOf("link-1").GetComponent<Toggle>().isOn = true;
            // The relation link page is titled with the tool key, not the link's own "Lamp rules"
            // title.
            Assert.Equal((false, true, "create_relation_link"), (_characterPage.gameObject.activeSelf, _library.RelationLinkPage.gameObject.activeSelf, TitleOf(_library.RelationLinkPage)));
            _library.OpenBrowserPage(true);
            // Opening the browser hides the relation link page and shows the browser while the
            // no-selection page stays hidden.
            Assert.Equal((false, true, false), (_library.RelationLinkPage.gameObject.activeSelf, _browser.gameObject.activeSelf, _noSelection.activeSelf));
        }

        [Fact]
        public void K4_NodeIsSelectedDraggedOnTheGridAndRemovedAfterConfirmation()
        {
            StartCreate(GraphData());
            OpenEditor();
            CreateNode node = NodeOf("valve-01");
            // Before removal, the valve's right connector holds exactly the one relation to the
            // lamp from GraphData.
            Assert.Equal("lamp-01", Assert.Single(node.GetConnectorAtSide(ConnectorSide.RIGHT).Relations).childIdentifier);

            node.GetComponent<Toggle>().isOn = true;
            Assert.Equal((node, true, "Valve"), (_editor.NodeEditor.SelectedNode, node.transform.Find("Remove").gameObject.activeSelf, TitleOf(_library.InteractablePage)));
            node.OnBeginDrag(new PointerEventData());
            node.OnDrag(new PointerEventData { delta = new Vector2(74, -24) });
            node.OnEndDrag(new PointerEventData());
            // The drag ends at (25, 0) in anchored units although the pointer moved by (74, -24).
            Assert.Equal(new Vector2(25, 0), node.RectTransform.anchoredPosition);

            // Cancelling the lamp's removal must leave it in place, as the later NodeOf("lamp-01")
            // confirms.
            NodeOf("lamp-01").RemoveNode();
            Click(_popup, "Cancel");
            node.RemoveNode();
            Assert.Equal("remove_title", PopupText(_popup, "Title"));
            Click(_popup, "Confirm");
            // Unity destroys objects at the end of a frame, so one step is needed before the node
            // compares equal to null.
            EngineLoop.Step();
            Assert.True(node == null);
            Assert.NotNull(NodeOf("lamp-01"));
            // Removing the valve drops the relations it parents, while link-1 keeps its relation
            // to the lamp, and with nothing selected the no-selection page returns.
            Assert.Empty(_editor.NodeEditor.builder.GetRelationCreationDataForParent("valve-01"));
            Assert.Single(_editor.NodeEditor.builder.GetRelationCreationDataForParent("link-1"));
            Assert.True(_noSelection.activeSelf);
        }

        /// <summary>A parameter value input, as the condition and action rows and the editor's pages hold one.</summary>
        private static CreateDynamicInputField ValueField(Transform parent, UnityAction<string> onValue)
        {
            // Builds the input, its placeholder, the dropdown, the wildcard toggle and icon and
            // the Media button that CreateDynamicInputField switches between; its value event
            // forwards each reported value to onValue.
            GameObject go = NewUIObject("Value", parent);
            var input = Child<TMP_InputField>(go.transform, "Input");
            input.placeholder = NewText("Placeholder", input.transform);
            var changed = new UnityEvent<string>();
            changed.AddListener(onValue);
            return Add<CreateDynamicInputField>(go, "_entryTypeInputField", input, "_entryTypeDropdown", NewDropdown("Dropdown", go.transform),
                "_wildcardToggleIcon", NewUIObject("Icon", go.transform), "_wildcardToggle", Child<Toggle>(go.transform, "Wildcard"),
                "_mediaBrowserButton", Child<Button>(go.transform, "Media"), "_valueChanged", changed);
        }

        private CreateDynamicInputField NewField()
        {
            GameObject root = NewObject("Field");
            CreateDynamicInputField field = ValueField(root.transform, _values.Add);
            // The root is activated only after the field is wired, so the field's components wake
            // with every reference set.
            root.SetActive(true);
            // ValueField does not connect the wildcard toggle to the field, so this does it;
            // without it toggling "Wildcard" in K5 would change nothing.
            field.transform.Find("Wildcard").GetComponent<Toggle>().onValueChanged.AddListener(field.OnWildcardInputToggled);
            return field;
        }

        /// <summary>
        /// Transform.Find accepts a slash-separated path, which K6 uses to reach "Value/Dropdown"
        /// inside a condition row.
        /// </summary>
        private static T Part<T>(Component field, string name) => field.transform.Find(name).GetComponent<T>();

        /// <summary>
        /// The fields JSON may use unquoted keys and single quotes, which Newtonsoft's parser
        /// accepts.
        /// </summary>
        private static ParameterData Parameter(string fields) => new ParameterData { title = "Value", fields = JObject.Parse(fields) };

        [Fact]
        public void K5_FieldIsTypedOrChosenAsTheParameterSays()
        {
            StartApp(EchoAppType.CREATE);
            SignIn();
            CreateDynamicInputField field = NewField();
            var input = Part<TMP_InputField>(field, "Input");
            var dropdown = Part<TMP_Dropdown>(field, "Dropdown");

            field.Initialize(Parameter("{wildcards: {Any: '*'}}"), ParameterDataType.INT);
            Assert.False(dropdown.interactable);
            field.Initialize(Parameter("{configurable: true}"), ParameterDataType.FLOAT);
            Assert.Equal((true, false, TMP_InputField.ContentType.DecimalNumber), (input.gameObject.activeSelf, dropdown.gameObject.activeSelf, input.contentType));
            input.text = "2.5";
            field.Initialize(Parameter("{enumvalues: ['open', 'closed'], wildcards: {Any: '*'}}"), ParameterDataType.STRING);
            Assert.Equal(new[] { "*", "open", "closed" }, dropdown.options.Select(o => o.text));
            Assert.Equal((false, true, false), (input.gameObject.activeSelf, dropdown.gameObject.activeSelf, dropdown.interactable));
            dropdown.value = 2;
            // Initialize reports nothing, so only the typed "2.5" and the chosen "closed" are
            // recorded.
            Assert.Equal(new[] { "2.5", "closed" }, _values);
        }

        [Fact]
        public void K5_WildcardFieldSwitchesToATypedValue()
        {
            StartApp(EchoAppType.CREATE);
            SignIn();
            CreateDynamicInputField field = NewField();
            var input = Part<TMP_InputField>(field, "Input");
            var dropdown = Part<TMP_Dropdown>(field, "Dropdown");

            field.Initialize(Parameter("{configurable: true, wildcards: {'Any value': '*'}}"), ParameterDataType.INT);
            // Showing the wildcard value "*" selects its "Any value" caption and makes the
            // wildcard toggle visible.
            field.SetTextWithoutNotify("*");
            Assert.Equal((true, "Any value", true), (dropdown.gameObject.activeSelf, Caption(dropdown), Part<Toggle>(field, "Wildcard").gameObject.activeSelf));
            // Switching the toggle on shows the text input still holding "*"; typing 7 reports
            // "7", and switching back reports "*" again and restores the caption, giving "7,*".
            Part<Toggle>(field, "Wildcard").isOn = true;
            Assert.Equal((true, "*"), (input.gameObject.activeSelf, input.text));
            input.text = "7";
            Part<Toggle>(field, "Wildcard").isOn = false;
            Assert.Equal(("7,*", "Any value"), (string.Join(",", _values), Caption(dropdown)));
        }

        [Fact]
        public void K5_KeyValueFieldShowsTextsAndGivesValues()
        {
            StartApp(EchoAppType.CREATE);
            SignIn();
            CreateDynamicInputField field = NewField();
            var dropdown = Part<TMP_Dropdown>(field, "Dropdown");

            // Key-value pairs show keys but report values: "9" shows "High", picking index 0
            // reports "1", and SetupInitialValue("9") shows "High" again.
            field.Initialize(Parameter("{configurable: true, keyvaluepairs: {Low: '1', High: '9'}}"), ParameterDataType.INT);
            field.SetTextWithoutNotify("9");
            Assert.Equal("High", Caption(dropdown));
            dropdown.value = 0;
            Assert.Equal(new[] { "1" }, _values);
            field.SetupInitialValue("9");
            Assert.Equal("High", Caption(dropdown));
        }

        [Fact]
        public void K5_MediaFieldListsUploadedFilesAgainAfterTheMediaBrowser()
        {
            StartApp(EchoAppType.CREATE);
            SignIn();
            // User-uploaded images are listed after the enum values, so the dropdown starts as
            // "none", "photo.png".
            EchoCreate.images.AddImage("photo.png", ImageType.UserUploadedImage, new byte[] { 1 });
            CreateDynamicInputField field = NewField();
            var dropdown = Part<TMP_Dropdown>(field, "Dropdown");
            bool browserWanted = false;
            field.MediaBrowserButtonPressed += () => browserWanted = true;

            field.Initialize(Parameter("{configurable: true, mediausage: 'image', enumvalues: ['none']}"), ParameterDataType.STRING);
            Assert.Equal(new[] { "none", "photo.png" }, dropdown.options.Select(o => o.text));
            // The Media button only raises MediaBrowserButtonPressed; opening a browser is left to
            // whoever listens.
            Click(Part<Button>(field, "Media"));
            Assert.True(browserWanted);
            field.SetTextWithoutNotify("photo.png");
            EchoCreate.images.AddImage("plan.jpg", ImageType.UserUploadedImage, new byte[] { 1 });
            // After the browser closes the list is rebuilt with the newly added image, while the
            // chosen "photo.png" stays selected at index 1; with "none" set the caption reads
            // "none".
            field.OnMediaBrowserExited();
            Assert.Equal(new[] { "none", "photo.png", "plan.jpg" }, dropdown.options.Select(o => o.text));
            Assert.Equal(1, dropdown.value);
            field.SetTextWithoutNotify("none");
            field.OnMediaBrowserExited();
            Assert.Equal("none", Caption(dropdown));
        }

        [Fact]
        public void K5_MediaButtonOfARelationRowOpensTheBrowserAndClosingItListsTheFilesAgain()
        {
            JObject data = GraphData();
            // The relation link condition compares the lamp's added "Sign" parameter, which is a
            // media image field, so the row's value field shows the Media button and dropdown.
            data["videos"]["UserUploadedVideo"] = new JArray();
            ((JArray)data["interactables"][1]["interactableContent"]["parameters"]).Add(JObject.Parse("{title: 'Sign', fields: {type: 'STRING', configurable: true, mediausage: 'image', enumvalues: ['none']}}"));
            StartCreate(data);
            OpenEditor();
            // Gives link-1 a first relation with one condition, so selecting the node puts one
            // condition row on the relation link page.
            _editor.NodeEditor.builder.UpdateRelation(new RelationData { relationIdentifier = "link-1", conditions = new JArray(Condition("lamp-01", "Sign", "EQUAL", "none")) }, 0);
            NodeOf("link-1").GetComponent<Toggle>().isOn = true;
            Transform value = _library.RelationLinkPage.GetComponentInChildren<RelationConditionListEntry>().transform.Find("Value");

            Click(value.Find("Media"));
            Assert.True(_mediaBrowser.gameObject.activeSelf);
            EchoCreate.images.AddImage("plan.png", ImageType.UserUploadedImage, new byte[] { 1 });
            // Closing the media browser makes the row's field list the files again, now including
            // "plan.png" added while it was open.
            _mediaBrowser.Close();
            Assert.Equal(new[] { "none", "plan.png" }, Part<TMP_Dropdown>(value, "Dropdown").options.Select(o => o.text));
        }

        private static RelationConditionListEntry ConditionRow(Transform parent)
        {
            GameObject row = NewUIObject("Condition", parent);
            // Each condition row is 80 high; K6 checks that the relation row's height grows by
            // this for each condition.
            row.AddComponent<LayoutElement>().minHeight = 80;
            var entry = row.AddComponent<RelationConditionListEntry>();
            Set(entry, "_interactableDropdown", NewDropdown("Interactable", row.transform), "_parameterDropdown", NewDropdown("Parameter", row.transform),
                "_comparisonDropdown", NewDropdown("Comparison", row.transform), "_andToggle", Child<Toggle>(row.transform, "And"), "_valueField", ValueField(row.transform, entry.OnValueChanged));
            return entry;
        }

        private static RelationActionListEntry ActionRow(Transform parent)
        {
            GameObject row = NewUIObject("Action", parent);
            // Action rows are 60 high, smaller than condition rows.
            row.AddComponent<LayoutElement>().minHeight = 60;
            var entry = row.AddComponent<RelationActionListEntry>();
            Set(entry, "_interactableDropdown", NewDropdown("Interactable", row.transform), "_parameterDropdown", NewDropdown("Parameter", row.transform),
                "_valueField", ValueField(row.transform, entry.OnValueChanged));
            return entry;
        }

        /// <summary>The relation row prefab of the relation editor: a default condition and action row above the add buttons.</summary>
        private RelationListEntry RelationPrefab()
        {
            GameObject go = Prefab("Relation");
            go.AddComponent<LayoutElement>().minHeight = 100;
            Transform conditions = NewUIObject("Conditions", go.transform).transform;
            Transform actions = NewUIObject("Actions", go.transform).transform;
            // Condition and action templates are built under Prefabs, apart from the lists, while
            // a default condition and action row go into the lists.
            var relation = Add<RelationListEntry>(go, "_titleText", NewText("Title", go.transform), "_conditionEntry", ConditionRow(Prefabs).gameObject, "_actionEntry", ActionRow(Prefabs).gameObject,
                "_conditionsList", conditions, "_actionsList", actions, "_defaultConditionEntry", ConditionRow(conditions), "_defaultActionEntry", ActionRow(actions));
            // The add buttons are created after the default rows, so they come last in each list;
            // Rows skips them because they carry no row component.
            NewUIObject("AddCondition", conditions);
            NewUIObject("AddAction", actions);
            return relation;
        }

        /// <summary>A relation row initialized on a valve-to-lamp link.</summary>
        private RelationListEntry NewRelation(JObject data)
        {
            // Works on a copy of the prefab under its own parent, so the prefab stays unchanged
            // for later rows.
            RelationListEntry relation = Object.Instantiate(RelationPrefab(), NewUIObject("Relations", _editorObject.transform).transform);
            // Each relation row reads one valve-to-lamp creation entry and the relation parsed
            // from JSON; two steps let the rows it creates settle before tests read them.
            relation.Initialize(_editor, new[] { new RelationCreationData { parentIdentifier = "valve-01", childIdentifier = "lamp-01" } }, data.ToObject<RelationData>());
            EngineLoop.Step(2);
            return relation;
        }

        private static JObject Condition(string interactable, string parameter, string comparison, string value) =>
            JObject.FromObject(new { interactableIdentifier = interactable, parameterTitle = parameter, comparison, value });

        private static JObject Action(string interactable, string parameter, string value) =>
            JObject.FromObject(new { interactableIdentifier = interactable, parameterTitle = parameter, value });

        /// <summary>
        /// A condition group joins its conditions with "AND" or "OR" and may hold further groups.
        /// </summary>
        private static JObject Group(string conditional, params JObject[] conditions) => new JObject { ["conditional"] = conditional, ["conditions"] = new JArray(conditions) };

        /// <summary>
        /// Yields only active children carrying a T, so inactive rows and the add buttons are
        /// skipped.
        /// </summary>
        private static IEnumerable<T> Rows<T>(RelationListEntry relation, string list) where T : Component =>
            relation.transform.Find(list).Cast<Transform>().Where(row => row.gameObject.activeSelf).Select(row => row.GetComponent<T>()).Where(row => row != null);

        private static JToken Copied(RelationListEntry relation)
        {
            // Writes to the system clipboard, replacing its contents, then parses the text back so
            // tests can compare JSON.
            relation.CopyRelationDataToClipboard();
            return JToken.Parse(GUIUtility.systemCopyBuffer);
        }

        [Fact]
        public void K6_NestedConditionsAndActionsLoadIntoRowsAndCopyBack()
        {
            StartCreate();
            OpenEditor();
            var data = new JObject
            {
                ["relationIdentifier"] = "valve-01",
                ["conditions"] = Group("OR", Group("AND", Condition("valve-01", "Open", "EQUAL", "true"), Condition("lamp-01", "On", "NOT_EQUAL", "false")),
                    Condition("lamp-01", "Brightness", "GREATER_THAN", "5")),
                ["actions"] = new JArray(Action("lamp-01", "On", "true"), Action("lamp-01", "Brightness", "8")),
            };

            RelationListEntry relation = NewRelation(data);

            Assert.Equal("Relation 1", TitleOf(relation));
            RelationConditionListEntry[] conditions = Rows<RelationConditionListEntry>(relation, "Conditions").ToArray();
            Assert.Equal(new[] { "Open", "On", "Brightness" }, conditions.Select(c => c.Content.parameterTitle));
            Assert.Equal(new[] { true, false }, conditions.Skip(1).Select(c => Part<Toggle>(c, "And").isOn));
            Assert.Equal("GREATER_THAN", Caption(Part<TMP_Dropdown>(conditions[2], "Comparison")));
            Assert.Equal(new[] { "8" }, Rows<RelationActionListEntry>(relation, "Actions").Skip(1).Select(a => a.ActionData.value));
            Assert.True(JToken.DeepEquals(data, Copied(relation)));
            Assert.Equal(3 * 80 + 64, relation.GetComponent<LayoutElement>().minHeight);
        }

        [Fact]
        public void K6_RowChangesRebuildTheRelationInTheGraph()
        {
            StartCreate();
            OpenEditor();
            RelationListEntry relation = NewRelation(new JObject
            {
                ["relationIdentifier"] = "valve-01",
                ["conditions"] = new JArray(Condition("valve-01", "Open", "EQUAL", "true"), Condition("lamp-01", "On", "EQUAL", "true")),
                ["actions"] = new JArray(Action("lamp-01", "Brightness", "8")),
            });

            relation.AddCondition();
            RelationConditionListEntry[] conditions = Rows<RelationConditionListEntry>(relation, "Conditions").ToArray();
            Part<Toggle>(conditions[2], "And").isOn = false;
            Part<TMP_Dropdown>(conditions[2], "Value/Dropdown").value = 1;
            relation.AddAction();

            RelationData built = _editor.NodeEditor.builder.GetRelations("valve-01")[0];
            JObject c3 = Condition("valve-01", "Open", "EQUAL", "false");
            Assert.True(JToken.DeepEquals(Group("OR", Group("AND", Condition("valve-01", "Open", "EQUAL", "true"), Condition("lamp-01", "On", "EQUAL", "true")), c3), built.conditions));
            Assert.Equal(("lamp-01", "On"), (built.actions[1].interactableIdentifier, built.actions[1].parameterTitle));
            conditions[1].Remove();
            Assert.True(JToken.DeepEquals(Group("OR", Condition("valve-01", "Open", "EQUAL", "true"), c3), _editor.NodeEditor.builder.GetRelations("valve-01")[0].conditions));
        }

        [Fact]
        public void K6_RelationLinkNodeShowsItsRelationsAsRowsThatEditThem()
        {
            StartCreate(GraphData());
            OpenEditor();
            _editor.NodeEditor.builder.UpdateRelation(new RelationData { relationIdentifier = "link-1", conditions = new JArray(Condition("lamp-01", "On", "EQUAL", "true")) }, 0);

            NodeOf("link-1").GetComponent<Toggle>().isOn = true;
            EngineLoop.Step(2);
            RelationListEntry relation = Assert.Single(_library.RelationLinkPage.GetComponentsInChildren<RelationListEntry>());
            RelationConditionListEntry condition = Rows<RelationConditionListEntry>(relation, "Conditions").Single();
            Assert.Equal(("Relation 1", "On"), (TitleOf(relation), condition.Content.parameterTitle));
            Part<TMP_Dropdown>(condition, "Comparison").value = (int)ComparisonOperator.NOT_EQUAL;
            Assert.True(JToken.DeepEquals(new JArray(Condition("lamp-01", "On", "NOT_EQUAL", "true")), _editor.NodeEditor.builder.GetRelations("link-1")[0].conditions));
        }

        [Fact]
        public void K6_NewRelationStartsFromTheDefaultsWithADutchTitle()
        {
            StartCreate();
            // The language is set before OpenEditor, so the relation title comes out as "Relatie
            // 1".
            EchoCreate.authentication.currentUser.language = "nl-NL";
            OpenEditor();

            RelationListEntry relation = NewRelation(new JObject { ["relationIdentifier"] = "valve-01" });
            // Writing the defaults stores the valve's Open condition with an empty value and the
            // lamp's On action as the relation's first entries.
            relation.AddDefaultEntryDataToBuilder();

            Assert.Equal("Relatie 1", TitleOf(relation));
            RelationData built = _editor.NodeEditor.builder.GetRelations("valve-01")[0];
            Assert.True(JToken.DeepEquals(new JArray(Condition("valve-01", "Open", "EQUAL", string.Empty)), built.conditions));
            Assert.Equal(("lamp-01", "On"), (built.actions[0].interactableIdentifier, built.actions[0].parameterTitle));
        }
    }
}
