// The start screen as the scene holds it: the menu with its popup and the connection check.
using System;
using Echo;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Builds the start menu with its popup and connection screen, filling serialized fields by name;
/// the success and failure events set Passed and Failed, which Program polls after calling
/// CheckConnection on Manager.
/// </summary>
internal sealed class StartScreen
{
    private readonly TMP_Text _status;
    private readonly GameObject _popup;
    private readonly TMP_Text _popupTitle;
    private readonly TMP_Text _popupBody;

    public StartScreen()
    {
        var menu = new GameObject("Menu");
        // Inactive until the popup and the connection manager are wired, then activated at the end
        // of the constructor.
        menu.SetActive(false);
        _popup = Child("Popup", menu.transform);
        // Hidden at first; Show adds the popup's title and body only while it is active.
        _popup.SetActive(false);
        _popupTitle = Child("Title", _popup.transform).AddComponent<TextMeshProUGUI>();
        _popupBody = Child("Body", _popup.transform).AddComponent<TextMeshProUGUI>();
        Popup popup = _popup.AddComponent<Popup>();
        // The confirm and cancel buttons are created without a parent, outside the menu.
        Set(popup, "_titleText", _popupTitle, "_bodyText", _popupBody,
            "_confirmButton", new GameObject("Confirm").AddComponent<Button>(), "_cancelButton", new GameObject("Cancel").AddComponent<Button>());
        Set(menu.AddComponent<ExploreMenuManager>(), "defaultPopup", popup);

        GameObject screen = Child("Connection", menu.transform);
        _status = screen.AddComponent<TextMeshProUGUI>();
        Manager = screen.AddComponent<ConnectionUIManager>();
        // The localized texts are entries of the "Start" table; the two events are the only way
        // Passed or Failed become true.
        Set(Manager, "connectionCheckStatusText", _status,
            "connectionChecking", Text("Checking the connection..."), "connectionSuccess", Text("Connected."), "connectionFailure", Text("No connection."),
            "_newVersionAvailableTitle", Text("New version available"), "_newVersionAvailableText", Text("Please download the new version."),
            "offlinePopupTitle", Text("Offline"), "offlinePopupText", Text("The server cannot be reached."),
            "onConnectionCheckSuccess", Event(() => Passed = true), "onConnectionCheckFail", Event(() => Failed = true));
        menu.SetActive(true);
    }

    public ConnectionUIManager Manager { get; }

    public bool Passed { get; private set; }

    public bool Failed { get; private set; }

    /// <summary>What the screen shows now.</summary>
    public string Show() => _popup.activeSelf ? $"{_status.text} [popup: {_popupTitle.text} - {_popupBody.text}]" : _status.text;

    private static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static LocalizedString Text(string entry) => new LocalizedString("Start", entry);

    /// <summary>
    /// Wraps the action in a UnityEvent so it can fill a serialized event field.
    /// </summary>
    private static UnityEvent Event(Action action)
    {
        var unityEvent = new UnityEvent();
        unityEvent.AddListener(() => action());
        return unityEvent;
    }

    /// <summary>
    /// The arguments alternate between a field name and its value, so a trailing name without a
    /// value throws, and a name that is not a string fails its cast.
    /// </summary>
    private static void Set(object target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2) EngineLoop.SetSerializedField(target, (string)fields[i], fields[i + 1]);
    }
}
