/*
 * Tests the scenario-creation app by building its menu, previews, wizard pages and dashboard in
 * code, then driving them through toggles, dropdowns, input fields and popup buttons. StartMyEcho
 * must run first. It starts the app through StartCreate and stores the popup, previews, wizard and
 * dashboard in fields that the page builders and tests share. AvatarPage, EnvironmentPage and
 * SettingsPage each add one closed page under the wizard, so each test picks the pages it needs
 * and opens them itself. EngineLoop.Step lets components wake and run queued work before an
 * assertion, and RunUntil waits, with a timeout, for backend round trips to finish.
 */
using System;
using System.Linq;
using System.Reflection;
using Echo.AI;
using Echo.Backend;
using Echo.My.UI;
using Echo.Scenario;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using WebGL;
using Xunit;

namespace Echo.Tests
{
    public class MyEchoTests : CreateTest
    {
        private Popup _popup;
        private MyEchoScenarioWizard _wizard;
        private AvatarPreview _avatarPreview;
        private EnvironmentPreview _environmentPreview;
        /// <summary>
        /// Material the environment preview writes its cubemap and rotation into; the tests read
        /// its _Tex texture and _Rotation float back to see which preset was applied.
        /// </summary>
        private readonly Material _backdrop = new();
        /// <summary>
        /// Two distinct cubemaps, so an assertion can tell by reference whether the default preset
        /// or the warehouse preset is on the backdrop.
        /// </summary>
        private readonly Cubemap _defaultBackdrop = new(), _warehouseBackdrop = new();
        private GameObject[] _avatars;
        private MyEchoDashboardUIManager _dashboard;
        private Transform _rows;
        /// <summary>
        /// Icon mapped to a single character type on the dashboard; a row for a scenario with that
        /// type must show this exact sprite.
        /// </summary>
        private readonly Sprite _samIcon = new();

        /// <summary>The signed-in app with its content, and the menu as the scene holds it: popup, dashboard, preview and the wizard's object (its pages closed).</summary>
        private void StartMyEcho(JObject data = null)
        {
            StartCreate(data, EchoAppType.MY_ECHO);
            GameObject menu = NewObject("Menu");
            _popup = NewPopup(menu.transform);
            GameObject preview = NewUIObject("Preview", menu.transform);
            GameObject turntable = NewUIObject("Turntable", preview.transform);
            // Four avatar objects under the turntable; the avatar tests index them 0 to 3 and
            // expect only the chosen index to be active.
            _avatars = Enumerable.Range(0, 4).Select(i => NewUIObject("Avatar" + i, turntable.transform)).ToArray();
            _avatarPreview = Add<AvatarPreview>(preview, "_camera", preview.AddComponent<Camera>(), "_turntable", turntable.transform, "_avatars", _avatars,
                "_voiceSource", preview.AddComponent<AudioSource>());
            _environmentPreview = Add<EnvironmentPreview>(preview, "_environmentMaterial", _backdrop,
                "_environmentPresets", Presets(("", _defaultBackdrop, 0), ("warehouse", _warehouseBackdrop, 90)));
            // The wizard starts with no pages; each test adds only the pages it needs before
            // opening them.
            _wizard = NewUIObject("Wizard", menu.transform).AddComponent<MyEchoScenarioWizard>();

            GameObject dashboardObject = NewUIObject("Dashboard", menu.transform);
            GameObject list = NewUIObject("List", dashboardObject.transform);
            _rows = NewUIObject("Rows", list.transform).transform;
            // The tile list clones this row prefab into _rows. Its child names Title, Summary,
            // Model, Character and Buttons are the names RowText and the tests look up with Find.
            GameObject row = Prefab("Row");
            Add<MyEchoScenarioListEntry>(row, "_scenarioModelImage", Child<Image>(row.transform, "Model"), "_scenarioCharacterImage", Child<Image>(row.transform, "Character"),
                "_scenarioCharacterNameText", NewText("Title", row.transform), "_scenarioSummaryText", NewText("Summary", row.transform), "_buttons", NewUIObject("Buttons", row.transform));
            _dashboard = Add<MyEchoDashboardUIManager>(dashboardObject, "_characterIcons", new[] { new AICharacterIcon { type = AICharacterType.Female_Casual_0185, icon = _samIcon } },
                "_defaultCharacterIcon", new Sprite());
            SetTexts(_dashboard);
            // The tile list and the dashboard refer to each other, so the dashboard is created
            // first and gets its list field assigned afterwards.
            Set(_dashboard, "_scenarioTileList", Add<MyEchoScenarioTileList>(list, "_dashboard", _dashboard, "_scenarioListEntryPrefab", row, "_content", _rows));
            Add<MyEchoMenuManager>(menu, "defaultPopup", _popup, "_dashboard", _dashboard, "_scenarioWizard", _wizard);
            // Activated last, once every reference is assigned, so components that wake on
            // activation find their fields already set.
            menu.SetActive(true);
        }

        /// <summary>
        /// Builds an array of EnvironmentPreview's private nested EnvironmentPreset type by
        /// reflection, because the test cannot name that type. It creates one element per tuple, in
        /// order, and sets modelId, cubeMap and rotation on each.
        /// </summary>
        private static Array Presets(params (string modelId, Cubemap cubeMap, int rotation)[] presets)
        {
            // Only non-public nested types are searched. If no such type is found this returns
            // null, and Array.CreateInstance then throws.
            Type type = typeof(EnvironmentPreview).GetNestedType("EnvironmentPreset", BindingFlags.NonPublic);
            Array array = Array.CreateInstance(type, presets.Length);
            for (int i = 0; i < presets.Length; i++)
            {
                object preset = Activator.CreateInstance(type);
                Set(preset, "modelId", presets[i].modelId, "cubeMap", presets[i].cubeMap, "rotation", presets[i].rotation);
                // The preset is boxed, and its fields are set before SetValue. If the element type
                // is a struct, the array gets a copy, so any change made after this call would not
                // reach the array.
                array.SetValue(preset, i);
            }
            return array;
        }

        /// <summary>
        /// One toggle per AICharacterType in enum order; index i is also the avatar id given to
        /// that tile.
        /// </summary>
        private Toggle[] _avatarToggles;

        /// <summary>The avatar page (closed) with a tile per avatar type.</summary>
        private GameObject AvatarPage()
        {
            GameObject page = NewObject("AvatarPage", _wizard.transform);
            GameObject scroll = NewUIObject("Scroll", page.transform);
            Transform content = NewUIObject("Content", scroll.transform).transform;
            ToggleGroup group = content.gameObject.AddComponent<ToggleGroup>();
            // allowSwitchOff lets every toggle in the group be off at once, so the page does not
            // force a selection on its own.
            group.allowSwitchOff = true;
            // Tile i gets the i-th enum value, so the avatar tests rely on index 1 and index 2
            // mapping to the types they assert.
            _avatarToggles = Enum.GetValues<AICharacterType>().Select((type, i) =>
            {
                GameObject tileObject = NewUIObject(type.ToString(), content);
                var toggle = tileObject.AddComponent<Toggle>();
                toggle.group = group;
                var tile = Add<AvatarTile>(tileObject, "_avatarThumbnail", tileObject.AddComponent<Image>(), "_toggle", toggle, "_avatarId", i, "_avatarType", type);
                // Wired by hand as the tile prefab would be, so that setting isOn in a test
                // reaches the tile's preview selection.
                toggle.onValueChanged.AddListener(_ => tile.SelectAvatarInPreview());
                return toggle;
            }).ToArray();
            Add<AvatarModelSelectionUIManager>(page, "_wizard", _wizard, "_avatarPreview", _avatarPreview, "_environmentPreview", _environmentPreview,
                "_avatarScrollView", Add<ScrollRect>(scroll, "content", content));
            return page;
        }

        private TMP_Dropdown _versionDropdown;
        private GameObject[] _versionSummaries;
        private TMP_Text _environmentTitle;
        /// <summary>
        /// Parent of the environment tiles that EnvironmentList creates; OpenEnvironmentPage
        /// collects the tiles from here.
        /// </summary>
        private Transform _environmentTiles;

        /// <summary>The environment page (closed): the tile grid, title, description and the 2D/3D version dropdown with its summaries.</summary>
        private GameObject EnvironmentPage()
        {
            GameObject page = NewObject("EnvironmentPage", _wizard.transform);
            GameObject listObject = NewUIObject("List", page.transform);
            listObject.AddComponent<ToggleGroup>().allowSwitchOff = true;
            GameObject scroll = NewUIObject("Scroll", listObject.transform);
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(600, 900);
            _environmentTiles = NewUIObject("Content", scroll.transform).transform;
            Add<FlexibleGridLayout>(_environmentTiles.gameObject, "spacing", new Vector2(12, 12));
            GameObject tile = Prefab("EnvironmentTile");
            // The tile prefab has only an image and a toggle. Its toggle is not wired here,
            // because the clones are wired after the page opens.
            Add<EnvironmentTile>(tile, "_environmentThumbnail", tile.AddComponent<Image>(), "_toggle", tile.AddComponent<Toggle>());
            var list = Add<EnvironmentList>(listObject, "_environmentTilePrefab", tile, "_emptyEnvironmentTilePrefab", Prefab("EmptyTile"),
                "_defaultEnvironmentThumbnail", new Sprite(), "_environmentListScrollview", Add<ScrollRect>(scroll, "content", _environmentTiles));
            _versionDropdown = NewDropdown("Version", page.transform);
            // Option 0 is 2D and option 1 is 3D. The tests set these indexes and expect the model
            // id to switch between the -2d variant and its base id.
            _versionDropdown.AddOptions(new() { "2D", "3D" });
            _versionSummaries = new[] { NewUIObject("Summary2D", page.transform), NewUIObject("Summary3D", page.transform) };
            _environmentTitle = NewText("Title", page.transform);
            var manager = Add<EnvironmentSelectionUIManager>(page, "_wizard", _wizard, "_avatarPreview", _avatarPreview, "_environmentPreview", _environmentPreview,
                "_environmentList", list, "_environmentTitle", _environmentTitle, "_environmentDescription", NewText("Description", page.transform),
                "_environmentVersionSummaryObjects", _versionSummaries, "_versionDropdown", _versionDropdown);
            // Routes dropdown changes to the manager by hand; without this listener, setting value
            // in a test would never reach the wizard's model id.
            _versionDropdown.onValueChanged.AddListener(manager.OnEnvironmentVersionChanged);
            return page;
        }

        /// <summary>Opens the environment page; its tiles, made as it wakes, get their toggles wired as the tile prefab's are.</summary>
        private Toggle[] OpenEnvironmentPage(GameObject page)
        {
            page.SetActive(true);
            // The tiles exist only once the page is active, so they are collected after SetActive
            // and wired before the frame step.
            EnvironmentTile[] tiles = _environmentTiles.GetComponentsInChildren<EnvironmentTile>();
            foreach (EnvironmentTile tile in tiles) tile.GetComponent<Toggle>().onValueChanged.AddListener(_ => tile.SelectEnvironment());
            // One step after wiring lets the page finish its setup; the environment tests then
            // expect the first tile to be selected already.
            EngineLoop.Step();
            return tiles.Select(tile => tile.GetComponent<Toggle>()).ToArray();
        }

        private AvatarSettingsUIManager _settings;
        private TMP_Dropdown _presetDropdown, _voiceDropdown;
        private Slider[] _sliders;
        private TMP_InputField _backstory, _name, _description;
        private Button _save;
        private LocalizeStringEvent _backstoryTitle;
        private GameObject _activeFile;
        private TMP_Text _activeFileName;

        /// <summary>The AI character settings page (closed).</summary>
        private GameObject SettingsPage()
        {
            GameObject page = NewObject("SettingsPage", _wizard.transform);
            _presetDropdown = NewDropdown("Preset", page.transform);
            _presetDropdown.AddOptions(new() { "Custom", "Instructor" });
            _voiceDropdown = NewDropdown("Voice", page.transform);
            // Slider order matches the five personality traits passed to the manager below;
            // _sliders[1] is orderliness, which the tests set and read.
            _sliders = new[] { "Openness", "Orderliness", "Sociability", "Kindness", "Stability" }.Select(name => Child<Slider>(page.transform, name)).ToArray();
            GameObject fill = NewUIObject("Fill", _sliders[0].transform);
            fill.AddComponent<Image>();
            // Only the first slider's fill carries a color preset, so the preset test reads its
            // color to see the lock take effect.
            Add<SetColorPreset>(fill, "color", ColorPresetSystem.ColorTypes.OrgIdentity);
            // Local helper that gives each input field a text placeholder, which the backstory
            // assertions cast to TMP_Text and read.
            TMP_InputField Input(string name)
            {
                var field = Child<TMP_InputField>(page.transform, name);
                field.placeholder = NewText("Placeholder", field.transform);
                return field;
            }
            (_backstory, _name, _description) = (Input("Backstory"), Input("Name"), Input("Description"));
            ((TMP_Text)_backstory.placeholder).text = "Who is your character?";
            _backstoryTitle = Child<LocalizeStringEvent>(page.transform, "BackstoryTitle");
            // The title starts on the "required" entry, which the tests expect back after a preset
            // is undone or a custom character is reopened.
            _backstoryTitle.StringReference = Text("required");
            _save = Child<Button>(page.transform, "Save");
            _activeFile = NewUIObject("ActiveFile", page.transform);
            _activeFileName = NewText("FileName", _activeFile.transform);
            _settings = Add<AvatarSettingsUIManager>(page, "_wizard", _wizard, "_avatarPreview", _avatarPreview, "_environmentPreview", _environmentPreview,
                "_presetDropdown", _presetDropdown, "_opennessSlider", _sliders[0], "_orderlinessSlider", _sliders[1], "_sociabilitySlider", _sliders[2],
                "_kindnessSlider", _sliders[3], "_stabilitySlider", _sliders[4], "_backstoryInputField", _backstory, "_nameInputField", _name,
                "_descriptionInputField", _description, "_voiceDropdown", _voiceDropdown, "_saveButton", _save, "_backstoryTitleStringEvent", _backstoryTitle,
                "_activeFile", _activeFile, "_uploadFile", NewUIObject("UploadFile", page.transform), "_activeFileName", _activeFileName);
            SetTexts(_settings);
            return page;
        }

        /// <summary>
        /// Steps one frame first so rows created by the tile list are in the hierarchy before they
        /// are collected.
        /// </summary>
        private MyEchoScenarioListEntry[] Rows()
        {
            EngineLoop.Step();
            return _rows.GetComponentsInChildren<MyEchoScenarioListEntry>();
        }

        /// <summary>
        /// Reads the text of a row's named child; Find returns null for a missing child, and
        /// GetComponent on null then throws.
        /// </summary>
        private static string RowText(MyEchoScenarioListEntry row, string part) => row.transform.Find(part).GetComponent<TMP_Text>().text;

        [Fact]
        public void Y1_AvatarPageShowsTheFirstAvatarThenTheChosenOne()
        {
            StartMyEcho();
            GameObject page = AvatarPage();
            // A type set before the page opens does not last: the assertion below expects the
            // first enum value once the page wakes.
            _wizard.UpdateCharacterType(AICharacterType.Male_Business_0148);
            page.SetActive(true);
            EngineLoop.Step();
            // Opening shows avatar 0, sets the preview camera's field of view, resets the wizard's
            // character type, and puts the default preset on the backdrop.
            Assert.Equal((true, 30f, AICharacterType.Female_Casual_0185), (_avatars[0].activeSelf, _avatarPreview.GetComponent<Camera>().fieldOfView, _wizard.CharacterContent.type));
            Assert.Same(_defaultBackdrop, _backdrop.GetTexture("_Tex"));

            // Turning on tile 2 shows only avatar 2 and stores that enum value as the wizard's
            // character type.
            _avatarToggles[2].isOn = true;
            Assert.Equal(new[] { false, false, true, false }, _avatars.Select(a => a.activeSelf));
            Assert.Equal(AICharacterType.Female_Business_0211, _wizard.CharacterContent.type);
        }

        [Fact]
        public void Y2_EnvironmentPageChoosesTheModelAndItsVersion()
        {
            StartMyEcho();
            Toggle[] tiles = OpenEnvironmentPage(EnvironmentPage());
            Assert.Equal(6, _environmentTiles.childCount);
            Assert.Equal(292f, _environmentTiles.GetComponent<FlexibleGridLayout>().cellSize.y);
            // The first tile shows the warehouse thumbnail from the image store, and opening
            // selects it: title, base model id, the 3D option, an interactable dropdown, and
            // rotation 90 from its preset.
            Assert.Same(MyEcho.images.GetTexture("warehouse.png"), tiles[0].GetComponent<Image>().sprite.texture);
            Assert.Equal(("Warehouse", "warehouse", 1, true), (_environmentTitle.text, _wizard.ScenarioData.modelIdentifier, _versionDropdown.value, _versionDropdown.interactable));
            Assert.Equal(90f, _backdrop.GetFloat("_Rotation"));

            // Choosing 2D stores the -2d model id and shows only the first version summary.
            _versionDropdown.value = 0;
            Assert.Equal(("warehouse-2d", true, false), (_wizard.ScenarioData.modelIdentifier, _versionSummaries[0].activeSelf, _versionSummaries[1].activeSelf));
        }

        [Fact]
        public void Y2_TheVersionOfA2DTileIsTakenFromItsBaseModel()
        {
            StartMyEcho();
            Toggle[] tiles = OpenEnvironmentPage(EnvironmentPage());
            // Tile 1 is the 2D variant. The dropdown works from its base model, so option 0 gives
            // the -2d id and option 1 gives the base id.
            tiles[1].isOn = true;
            Assert.Equal(("Warehouse (2D)", "warehouse-2d"), (_environmentTitle.text, _wizard.ScenarioData.modelIdentifier));

            _versionDropdown.value = 0;
            Assert.Equal("warehouse-2d", _wizard.ScenarioData.modelIdentifier);
            _versionDropdown.value = 1;
            Assert.Equal("warehouse", _wizard.ScenarioData.modelIdentifier);
        }

        [Fact]
        public void Y2_ReturningToTheEnvironmentPageInEditSwitchesTheVersion()
        {
            StartMyEcho();
            // Opens a loaded scenario for editing, then closes and reopens the environment page to
            // test returning to it.
            _wizard.OpenForEditing(MyEcho.scenarios.GetLoadedScenarios()[0]);
            GameObject page = EnvironmentPage();
            Toggle[] tiles = OpenEnvironmentPage(page);
            page.SetActive(false);
            page.SetActive(true);
            tiles[1].isOn = true; // a toggle fired before the page is set up
            EngineLoop.Step();
            // After the step the stored model is still the base one, and the dropdown can still
            // switch it to the 2D id.
            Assert.Equal("warehouse", _wizard.ScenarioData.modelIdentifier);
            _versionDropdown.value = 0;
            Assert.Equal("warehouse-2d", _wizard.ScenarioData.modelIdentifier);
        }

        [Fact]
        public void Y3_SettingsPageFillsTheCharacterAndEnablesSave()
        {
            StartMyEcho();
            SettingsPage().SetActive(true);
            // Before any input, the voice caption shows the default character's voice name and
            // Save is disabled.
            Assert.Equal(("Sam", false), (Caption(_voiceDropdown), _save.interactable));

            _name.text = "Robin";
            _description.text = "Practise the safety briefing.";
            _backstory.text = "Robin runs the site.";
            _sliders[1].value = 8;
            // Voice option 1 supplies both the voice identifier and the language asserted below.
            _voiceDropdown.value = 1;
            AICharacterContent character = _wizard.CharacterContent;
            Assert.Equal(("Robin", "Robin runs the site.", 8, "voice-alex", "nl"), (character.name, character.backstory, character.personality.orderliness, character.voiceIdentifier, character.language));
            // The description goes into the scenario's metadata rather than the character,
            // together with the individual subscription tier.
            Assert.Equal(("Practise the safety briefing.", SubscriptionTier.INDIVIDUAL), (_wizard.ScenarioData.scenarioContent.meta.description, _wizard.ScenarioData.scenarioContent.meta.subscription));
            Assert.True(_save.interactable);

            // The preview plays a clip named after the voice id with a -speech suffix, on the
            // avatar preview's audio source.
            _settings.PreviewVoice();
            AudioSource voice = _avatarPreview.GetComponent<AudioSource>();
            Assert.Equal(("voice-alex-speech", true), (voice.clip.name, voice.isPlaying));
        }

        [Fact]
        public void Y3_APresetLocksBackstoryAndPersonalityAndDecidesSave()
        {
            StartMyEcho();
            SettingsPage().SetActive(true);
            _name.text = "Robin";
            _description.text = "Practise the safety briefing.";
            // A name and description alone leave Save disabled, because the custom preset still
            // needs a backstory.
            Assert.False(_save.interactable);

            // Casting the enum gives the dropdown index, so the option order must match
            // AICharacterPreset.
            _presetDropdown.value = (int)AICharacterPreset.INSTRUCTOR;
            EngineLoop.Step();
            // The instructor preset fixes orderliness at 9 and locks the sliders and the
            // backstory. It also switches the title entry and placeholder, turns the first fill
            // grey and enables Save.
            Assert.Equal((AICharacterPreset.INSTRUCTOR, 9, false, false), (_wizard.CharacterContent.preset, (int)_sliders[1].value, _sliders[1].interactable, _backstory.interactable));
            Assert.Equal(("_overridenBackstoryTitle", "_presetBackstroryPlaceholder _instructorPresetTitle preset."),
                (_backstoryTitle.StringReference.TableEntryReference, ((TMP_Text)_backstory.placeholder).text));
            Assert.Equal(ColorPresetSystem.ColorTypes.GenericGrey, _sliders[0].GetComponentInChildren<SetColorPreset>().Color);
            Assert.True(_save.interactable);

            // Back on custom, orderliness returns to 5 and the backstory unlocks. Save is disabled
            // again because no backstory was typed.
            _presetDropdown.value = (int)AICharacterPreset.CUSTOM;
            Assert.Equal((5, true, "required", "Who is your character?"), ((int)_sliders[1].value, _backstory.interactable, _backstoryTitle.StringReference.TableEntryReference, ((TMP_Text)_backstory.placeholder).text));
            Assert.False(_save.interactable);
        }

        [Fact]
        public void Y3_ReferenceFileIsUploadedCheckedAndDeleted()
        {
            StartMyEcho();
            SettingsPage().SetActive(true);
            // The wizard's first AI character id keys the reference file both in the AI system and
            // in the backend data.
            string character = _wizard.ScenarioData.scenarioContent.aiCharacters[0].characterIdentifier;
            _settings.UploadFile();
            // A disallowed extension opens the upload error popup and leaves the active-file row
            // hidden.
            FileDialog.Choose("notes.exe", new byte[] { 1 });
            Assert.Equal(("_fileUploadErrorTitle", "_incorrectFileTypeMessage", false), (PopupText(_popup, "Title"), PopupText(_popup, "Body"), _activeFile.activeSelf));
            _settings.UploadFile();
            // An eleven-megabyte payload is rejected with the size message instead of being
            // stored.
            FileDialog.Choose("manual.pdf", new byte[11 * 1024 * 1024]);
            Assert.Equal("_fileSizeExceededMessage", PopupText(_popup, "Body"));

            _settings.UploadFile();
            FileDialog.Choose("notes.txt", new byte[] { 1, 2, 3 });
            EngineLoop.Step();
            Assert.Equal(("notes.txt", true, "notes.txt"), (_activeFileName.text, _activeFile.activeSelf, MyEcho.ai.GetReferenceFileName(character)));
            // The backend write finishes later, so the loop runs for up to five seconds until the
            // file name appears under the character's key.
            Assert.True(EngineLoop.RunUntil(() => (string)Backend.Data["aiAssistantFiles"][character] == "notes.txt", 5f));
            _settings.UploadFile();
            // A cancelled dialog, with a null name and null data, keeps the current file in place.
            FileDialog.Choose(null, null);
            Assert.True(_activeFile.activeSelf);

            _settings.DeleteFile();
            // Delete asks for confirmation first. Only after Confirm does the popup later report
            // the deletion, after which the row is hidden, Save is disabled and the lookup returns
            // null.
            Assert.Equal("_deleteFileMessage", PopupText(_popup, "Body"));
            Click(_popup, "Confirm");
            Assert.True(EngineLoop.RunUntil(() => PopupText(_popup, "Body") == "_deletedFileMessage", 5f));
            Assert.Equal((false, false, null), (_activeFile.activeSelf, _save.interactable, MyEcho.ai.GetReferenceFileName(character)));
        }

        [Fact]
        public void Y3_ADeletedListedFileStaysOutOfTheNextFileList()
        {
            JObject data = BackendServer.LoadSeed();
            // Seeds a stored file under the character's key, so editing the scenario opens with
            // that file already shown.
            data["aiAssistantFiles"]["sam"] = "manual.pdf";
            StartMyEcho(data);
            _wizard.OpenForEditing(MyEcho.scenarios.GetLoadedScenarios()[0]);
            SettingsPage().SetActive(true);
            Assert.Equal(("manual.pdf", true), (_activeFileName.text, _activeFile.activeSelf));

            _settings.DeleteFile();
            Click(_popup, "Confirm");
            Assert.True(EngineLoop.RunUntil(() => PopupText(_popup, "Body") == "_deletedFileMessage", 5f));
            bool listed = false;
            // Downloading the file list again must not bring back the file deleted above; the
            // callback sets the flag once the status reports done.
            MyEcho.ai.DownloadFilesForAssistantsInScenarios(MyEcho.scenarios.GetLoadedScenarios(), status => listed = status.IsDone);
            Assert.True(EngineLoop.RunUntil(() => listed, 5f));
            Assert.Null(MyEcho.ai.GetReferenceFileName("sam"));
        }

        [Fact]
        public void Y1_ReturningToTheAvatarPageKeepsTheChosenAvatar()
        {
            StartMyEcho();
            GameObject page = AvatarPage();
            page.SetActive(true);
            EngineLoop.Step();
            _avatarToggles[2].isOn = true;
            page.SetActive(false);
            page.SetActive(true);
            _avatarToggles[1].isOn = true; // a toggle fired before the page is set up
            EngineLoop.Step();
            // The first choice survives closing and reopening the page, and a tile 1 toggle fired
            // before setup does not replace it after the step.
            Assert.Equal((AICharacterType.Female_Business_0211, true), (_wizard.CharacterContent.type, _avatars[2].activeSelf));
        }

        [Fact]
        public void Y3_ReturningToTheSettingsPageShowsWhatTheWizardKeeps()
        {
            StartMyEcho();
            GameObject page = SettingsPage();
            page.SetActive(true);
            _name.text = "Robin";
            _backstory.text = "Robin runs the site.";
            page.SetActive(false);
            page.SetActive(true);
            // The name and backstory come back from the wizard. Save still waits for the
            // description, which is typed afterwards.
            Assert.Equal(("Robin", "Robin runs the site.", false), (_name.text, _backstory.text, _save.interactable));
            _description.text = "Practise the safety briefing.";
            Assert.True(_save.interactable);
        }

        [Fact]
        public void Y3_ABackstoryTypedOnCustomComesBackAfterAPreset()
        {
            StartMyEcho();
            SettingsPage().SetActive(true);
            _backstory.text = "Robin runs the site.";
            _presetDropdown.value = (int)AICharacterPreset.INSTRUCTOR;
            _presetDropdown.value = (int)AICharacterPreset.CUSTOM;
            // Text typed under custom is kept while a preset overrides it, then restored to both
            // the field and the character.
            Assert.Equal(("Robin runs the site.", "Robin runs the site."), (_backstory.text, _wizard.CharacterContent.backstory));
        }

        [Fact]
        public void Y3_EditingACustomCharacterAfterAnInstructorOneUnlocksThePage()
        {
            StartMyEcho();
            ScenarioData scenario = MyEcho.scenarios.GetLoadedScenarios()[0];
            _wizard.OpenForEditing(scenario);
            // The preset is changed on the wizard directly. Closing the wizard and reopening the
            // same scenario must unlock the page and reset the title entry.
            _wizard.UpdateCharacterPreset(AICharacterPreset.INSTRUCTOR);
            SettingsPage().SetActive(true);
            Assert.False(_backstory.interactable);
            _wizard.gameObject.SetActive(false);

            _wizard.OpenForEditing(scenario);
            Assert.Equal((true, true, "required"), (_backstory.interactable, _sliders[0].interactable, _backstoryTitle.StringReference.TableEntryReference));
        }

        [Fact]
        public void Y4_BackdropShowsTheChosenEnvironmentAndComesBackToIt()
        {
            StartMyEcho();
            _environmentPreview.SelectEnvironment("warehouse");
            Assert.Equal((_warehouseBackdrop, 90f), (_backdrop.GetTexture("_Tex"), _backdrop.GetFloat("_Rotation")));
            // Showing the default backdrop keeps the selection remembered, so the restore call
            // returns to the warehouse cubemap.
            _environmentPreview.ShowDefaultEnvironment();
            Assert.Equal((_defaultBackdrop, 0f), (_backdrop.GetTexture("_Tex"), _backdrop.GetFloat("_Rotation")));
            _environmentPreview.RestoreSelectedEnvironment();
            Assert.Same(_warehouseBackdrop, _backdrop.GetTexture("_Tex"));
        }

        [Fact]
        public void Y5_DashboardListsOnlyTheUsersOwnScenarios()
        {
            StartMyEcho();
            _dashboard.LoadScenarioList();
            // A single row is expected, holding the scenario's title, summary, model thumbnail and
            // mapped character icon.
            MyEchoScenarioListEntry row = Assert.Single(Rows());
            Assert.Equal(("Valve check", "Check the valves with Sam."), (RowText(row, "Title"), RowText(row, "Summary")));
            Assert.Same(MyEcho.images.GetTexture("warehouse.png"), row.transform.Find("Model").GetComponent<Image>().sprite.texture);
            Assert.Same(_samIcon, row.transform.Find("Character").GetComponent<Image>().sprite);
            AICharacterScenarioEntry entry = row.EntryData;
            // The entry's date is a stored UTC time converted to local time and formatted
            // day-month-year, so the expected value is converted the same way.
            Assert.Equal(("Warehouse", new DateTime(2026, 12, 1, 9, 30, 0).ToLocalTime().ToString("dd-MM-yyyy HH:mm")), (entry.modelName, entry.date));
        }

        [Fact]
        public void Y6_EditOpensTheWizardOnACopyOfTheScenario()
        {
            StartMyEcho();
            GameObject page = AvatarPage();
            _dashboard.LoadScenarioList();
            MyEchoScenarioListEntry row = Rows()[0];
            row.SelectScenario();
            // Selecting and then editing hides the row's buttons and opens the wizard in edit mode
            // on that scenario.
            row.EditScenario();
            page.SetActive(true);
            EngineLoop.Step();
            Assert.False(row.transform.Find("Buttons").gameObject.activeSelf);
            Assert.Equal((ScenarioWizardMode.EDIT, "valve-check", true), (_wizard.GetWizardModeForPage(page), _wizard.ScenarioData.scenarioIdentifier, _avatarToggles[0].isOn));

            _avatarToggles[1].isOn = true;
            Assert.Equal(AICharacterType.Male_Casual_0103, _wizard.CharacterContent.type);
            // Changing the avatar alters only the wizard's copy; the loaded scenario keeps its
            // original character type.
            Assert.Equal(AICharacterType.Female_Casual_0185, MyEcho.scenarios.GetLoadedScenarios()[0].scenarioContent.aiCharacters[0].characterContent.type);
        }

        [Fact]
        public void Y6_ClosingTheWizardAfterAnEditStartsANewScenario()
        {
            StartMyEcho();
            _wizard.OpenForEditing(MyEcho.scenarios.GetLoadedScenarios()[0]);
            // Deactivating and reactivating the wizard after an edit starts a fresh scenario, with
            // an empty name, a new identifier and Save disabled.
            _wizard.gameObject.SetActive(false);
            _wizard.gameObject.SetActive(true);
            SettingsPage().SetActive(true);
            Assert.Equal((string.Empty, false), (_name.text, _save.interactable));
            Assert.NotEqual("valve-check", _wizard.ScenarioData.scenarioIdentifier);
        }

        [Fact]
        public void Y7_DeleteAfterConfirmationRemovesTheScenarioAndItsAssistant()
        {
            JObject data = BackendServer.LoadSeed();
            // Adds an assistant for the character, so the test can check that deleting the
            // scenario also removes that assistant id.
            data["aiAssistants"] = new JArray(new JObject { ["characterIdentifier"] = "sam", ["assistantId"] = "asst-sam" });
            StartMyEcho(data);
            _dashboard.LoadScenarioList();
            Rows()[0].DeleteScenario();
            Assert.Equal(("_popupDeleteTitle", "_popupDeleteText"), (PopupText(_popup, "Title"), PopupText(_popup, "Body")));

            Click(_popup, "Confirm");
            // Confirm shows the deleting message at once. The popup closes when the backend work
            // ends, and the test waits up to ten seconds for that.
            Assert.Equal("_popupDeletingText", PopupText(_popup, "Body"));
            Assert.True(EngineLoop.RunUntil(() => !_popup.gameObject.activeSelf, 10f));
            Assert.Empty(Rows());
            Assert.False(MyEcho.ai.TryGetAssistantId("sam", out _));
            Assert.DoesNotContain(Backend.Data["scenarios"], s => (string)s["scenarioIdentifier"] == "valve-check");
        }
    }
}
