// The My Echo dashboard as the scene holds it: the menu with the list of the user's own scenarios, filled once the content is downloaded.
using System.Linq;
using Echo;
using Echo.My.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ScreenObjects;

/// <summary>
/// Builds the dashboard's objects under an inactive menu, fills their serialized fields by name and
/// activates the menu; LoadScenarioList then asks the dashboard to fill its list and reads the rows
/// back as text.
/// </summary>
internal sealed class MyEchoScreen
{
    private readonly MyEchoDashboardUIManager _dashboard;
    private readonly Transform _rows;

    public MyEchoScreen()
    {
        GameObject menu = Child("Menu", null);
        // Inactive until the dashboard, the tile list and the menu manager all hold their
        // references.
        menu.SetActive(false);
        GameObject dashboardObject = Child("Dashboard", menu.transform);
        GameObject list = Child("List", dashboardObject.transform);
        _rows = Child("Rows", list.transform).transform;
        GameObject prefabs = Child("Prefabs", null);
        prefabs.SetActive(false);
        GameObject row = Child("Row", prefabs.transform);
        Set(row.AddComponent<MyEchoScenarioListEntry>(), "_scenarioModelImage", Child("Model", row.transform).AddComponent<Image>(),
            "_scenarioCharacterImage", Child("Character", row.transform).AddComponent<Image>(), "_scenarioCharacterNameText", Text("Title", row.transform),
            "_scenarioSummaryText", Text("Summary", row.transform), "_buttons", Child("Buttons", row.transform));
        // An empty icon list and a blank default sprite are enough for the dashboard to show rows.
        _dashboard = Set(dashboardObject.AddComponent<MyEchoDashboardUIManager>(), "_characterIcons", new Echo.AI.AICharacterIcon[0], "_defaultCharacterIcon", new Sprite());
        // The tile list is given the dashboard and the dashboard is given the tile list, so each
        // can reach the other; the rows appear under _rows.
        Set(_dashboard, "_scenarioTileList", Set(list.AddComponent<MyEchoScenarioTileList>(), "_dashboard", _dashboard, "_scenarioListEntryPrefab", row, "_content", _rows));
        Set(menu.AddComponent<MyEchoMenuManager>(), "_dashboard", _dashboard);
        menu.SetActive(true);
    }

    /// <summary>The content download's success event: the dashboard lists the scenarios.</summary>
    public string LoadScenarioList()
    {
        _dashboard.LoadScenarioList();
        // One step lets the list create its rows before they are read.
        EngineLoop.Step();
        // Each row must have Title and Summary children with texts, or Find returns null and the
        // read throws; the model name and date come from the entry's data.
        var rows = _rows.GetComponentsInChildren<MyEchoScenarioListEntry>().Select(row =>
            $"{row.transform.Find("Title").GetComponent<TMP_Text>().text}: {row.transform.Find("Summary").GetComponent<TMP_Text>().text} ({row.EntryData.modelName}, {row.EntryData.date})");
        return "My scenarios:\n  " + string.Join("\n  ", rows);
    }
}
