// The scenario editor as the scene holds it, opened on the organisation's first scenario: its catalogue, the graph's nodes and the library's side panel with the browser.
using System;
using System.Linq;
using Echo;
using Echo.AI;
using Echo.Create.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ScreenObjects;

/// <summary>
/// Builds the scenario editor's objects while its root is inactive, fills each component's
/// serialized fields by name, then activates the root so the components wake with every reference
/// in place; OpenLibrary, Type and Show then drive the library browser and read it back as text.
/// </summary>
internal sealed class CreateScreen
{
    private readonly CreateLibraryUIManager _library;
    private readonly CreateLibraryBrowser _browser;
    /// <summary>
    /// The scroll content whose children are the browser's rows; Type looks here for group rows,
    /// and Show reads the texts of the active ones.
    /// </summary>
    private readonly Transform _rows;
    private readonly TMP_Text _groupTitle;
    /// <summary>
    /// Active while a group is open, so Show uses its state to choose between the group heading and
    /// the scenario heading.
    /// </summary>
    private readonly GameObject _navigation;
    /// <summary>
    /// OpenLibrary reads the titles of the opened scenario's nodes from the CreateNode children of
    /// this editor.
    /// </summary>
    private readonly CreateNodeEditor _nodeEditor;

    public CreateScreen()
    {
        // Selects the first loaded scenario before the editor is built, so the editor has a
        // scenario to open when it activates; the loaded list must hold at least one scenario or
        // the indexing throws.
        EchoCreate.scenarios.SetSelectedScenario(EchoCreate.scenarios.GetLoadedScenarios()[0]);
        GameObject editorObject = Child("ScenarioEditor", null);
        // Kept inactive until every field below is set; it is activated on the last line of the
        // constructor.
        editorObject.SetActive(false);
        var characters = ScriptableObject.CreateInstance<AICharacterSet>();
        string[] names = { "Anna", "Ben", "Carla", "David" };
        // Gives one configuration to each enabled character type and cycles through the four names
        // by index, so a fifth type gets names[4 % 4], which is "Anna" again.
        Set(characters, "_configurations", AICharacterCreateData.enabledCharacterTypes.Select((type, i) => new AICharacterConfiguration { type = type, displayName = names[i % names.Length] }).ToArray());
        var editor = editorObject.AddComponent<ScenarioEditorUIManager>();

        GameObject library = Child("Library", editorObject.transform);
        GameObject browser = Child("Browser", library.transform);
        // Hidden at first; OpenLibrary asks the library manager to open the browser page.
        browser.SetActive(false);
        GameObject scroll = Child("Scroll", browser.transform);
        _rows = Child("Content", scroll.transform).AddComponent<VerticalLayoutGroup>().transform;
        ScrollRect scrollRect = Set(scroll.AddComponent<ScrollRect>(), "content", _rows);
        GameObject prefabs = Child("Prefabs", null);
        // The row and node templates sit under this inactive holder so they do not run, and they
        // never become children of _rows.
        prefabs.SetActive(false);
        GameObject groupRow = Child("GroupRow", prefabs.transform);
        Set(groupRow.AddComponent<InteractableGroupListEntry>(), "_title", Text("Title", groupRow.transform), "_button", groupRow.AddComponent<Button>());
        GameObject entryRow = Child("EntryRow", prefabs.transform);
        Set(entryRow.AddComponent<DraggableLibraryListEntry>(), "_title", Text("Title", entryRow.transform), "_thumbnail", Child("Thumbnail", entryRow.transform).AddComponent<RawImage>(),
            "_selectedHighlight", Child("Highlight", entryRow.transform));
        GameObject nodePrefab = Child("Node", prefabs.transform);
        CreateNode node = Set(nodePrefab.AddComponent<CreateNode>(), "_removeButton", Child("Remove", nodePrefab.transform), "_toggle", nodePrefab.AddComponent<Toggle>());
        // The graph editor gets the node template; its CreateNode children are the nodes that
        // OpenLibrary lists.
        _nodeEditor = Set(Child("Graph", editorObject.transform).AddComponent<CreateNodeEditor>(), "_nodePrefab", node);
        GameObject emptyRow = Child("EmptyRow", prefabs.transform);
        emptyRow.AddComponent<EmptyLibraryListEntry>();
        _navigation = Child("Navigation", browser.transform);
        _groupTitle = Text("GroupTitle", _navigation.transform);
        GameObject options = Child("Options", browser.transform);
        _browser = browser.AddComponent<CreateLibraryBrowser>();
        // Each pair is a field name and its value: the three row templates, the navigation section
        // with its title, the scroll view, the options with the image search toggle, the editor
        // and the image search panel.
        Set(_browser, "_interactableGroupListEntryPrefab", groupRow, "_libraryListEntryPrefab", entryRow, "_emptyLibraryListEntryPrefab", emptyRow,
            "_navigationSection", _navigation, "_selectedInteractableGroupTitle", _groupTitle, "_scrollView", scrollRect, "_optionsSection", options,
            "_imageSearchToggle", Child("ImageSearch", options.transform).AddComponent<Toggle>(), "_scenarioEditorUIManager", editor,
            "_imageSearch", Child("ImageSearchPanel", library.transform).AddComponent<ImageSearch>());
        _library = library.AddComponent<CreateLibraryUIManager>();
        // The three information pages come from Page, so each starts hidden under the library.
        Set(_library, "_noSelectionPage", Child("NoSelection", library.transform), "_browser", _browser,
            "_InteractablePage", Page<CreateInteractableInformationPage>(library), "_characterPage", Page<CreateCharacterInformationPage>(library),
            "_relationLinkPage", Page<RelationLinkInformationPage>(library));
        // Set only after the library manager exists, because the browser and the library manager
        // refer to each other.
        Set(_browser, "_libraryUIManager", _library);
        Set(editor, "_dataEntries", Set(editorObject.AddComponent<CreateDataEntryManager>(), "_characters", characters), "_toggleGroup", editorObject.AddComponent<ToggleGroup>(),
            "_nodeEditor", _nodeEditor, "_libraryUIManager", _library,
            "_mediaBrowser", Child("MediaBrowser", editorObject.transform).AddComponent<CreateMediaBrowserUIManager>());
        // Activation last, so the components wake with their references already set.
        editorObject.SetActive(true);
    }

    /// <summary>The library toggle: shows the browser with the groups, below the nodes of the opened scenario.</summary>
    public string OpenLibrary()
    {
        // Opens the browser page with the argument true, then lists the node titles above the
        // library's rows from Show.
        _library.OpenBrowserPage(true);
        string nodes = string.Join(", ", _nodeEditor.GetComponentsInChildren<CreateNode>().Select(node => node.DataEntry.title));
        return $"Nodes of '{EchoCreate.scenarios.SelectedScenario.scenarioContent.meta.title}': {nodes}\n" + Show();
    }

    /// <summary>A group's name opens it, "back" goes back to the groups, any other line searches the list shown.</summary>
    public string Type(string line)
    {
        // Matches an active group row whose object name equals the untrimmed line, ignoring case;
        // for example, "valves" opens a row named "Valves", but " Valves" with a leading space is
        // searched instead.
        Transform group = _rows.Cast<Transform>().FirstOrDefault(row => row.gameObject.activeSelf && row.GetComponent<InteractableGroupListEntry>() != null
            && string.Equals(row.name, line, StringComparison.OrdinalIgnoreCase));
        // Clicking the row's button opens the group the same way a user's click would.
        if (group != null) group.GetComponent<Button>().onClick.Invoke();
        else if (line.Trim() == "back") _browser.NavigateBack();
        else _browser.SortAndEnableItemsFromSearchQuery(line.Trim());
        return Show();
    }

    /// <summary>What the library shows now: the group or scenario and its rows (blank rows left out).</summary>
    public string Show()
    {
        // One engine step lets the browser apply the click, the navigation or the search before
        // its rows are read.
        EngineLoop.Step();
        string heading = _navigation.activeSelf ? $"Library > {_groupTitle.text}" : $"Library of '{EchoCreate.scenarios.SelectedScenario.scenarioContent.meta.title}'";
        // Only active rows count, each by the first text in its children; rows without any text
        // yield null and are dropped.
        var rows = _rows.Cast<Transform>().Where(row => row.gameObject.activeSelf).Select(row => row.GetComponentInChildren<TMP_Text>()?.text).Where(text => text != null);
        return heading + ":\n  " + string.Join("\n  ", rows);
    }

    /// <summary>
    /// Creates a child of the library named after the page type and hides it before adding the
    /// component, so the page stays out of view until the library manager shows it.
    /// </summary>
    private static T Page<T>(GameObject library) where T : Component
    {
        GameObject page = Child(typeof(T).Name, library.transform);
        page.SetActive(false);
        return page.AddComponent<T>();
    }
}
