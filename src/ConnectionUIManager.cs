/*
 * Shows the result of a connection check and, once connected, of a server version check, then
 * raises one of two UnityEvents. ConnectionSystem reports through ConnectionResult, which is
 * subscribed only while the component is enabled. The handler updates the status text and starts a
 * coroutine that waits connectionStatusEventDelay seconds before going on. A connection leads to
 * CheckVersion, and a matching version raises onConnectionCheckSuccess. A mismatch also raises
 * that event in a debug build or with -debug; otherwise it clears the file cache and opens an
 * update popup that subclasses can replace. A failed version request, or being offline, ends in
 * onConnectionCheckFail.
 */
using System.Collections;
using Echo;
using Echo.Shared;
using Echo.Shared.Api;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

public class ConnectionUIManager : MonoBehaviour
{
    [Header("Connection Status")]
    [SerializeField] private TMP_Text connectionCheckStatusText;
    [SerializeField] private LocalizedString connectionChecking;
    [SerializeField] private LocalizedString connectionSuccess;
    [SerializeField] private LocalizedString connectionFailure;
    [Header("Version")]
    [SerializeField] protected LocalizedString _newVersionAvailableTitle;
    [SerializeField] protected LocalizedString _newVersionAvailableText;
    [Header("Timing")]
    [SerializeField] private float connectionStatusEventDelay = 0.5f;
    [Header("Connection Popup")]
    [SerializeField] private LocalizedString offlinePopupTitle;
    [SerializeField] private LocalizedString offlinePopupText;

    [Header("Connection Check Events")]
    public UnityEvent onConnectionCheckSuccess;
    public UnityEvent onConnectionCheckFail;

    private ConnectionSystem _connectionSystem;

    private void Awake()
    {
        _connectionSystem = EchoApp.GetSharedSystem<ConnectionSystem>();
    }

    /// <summary>
    /// Each enable resets the label to the checking message, so stale success or failure text from
    /// an earlier check is not shown while the new result is pending.
    /// </summary>
    private void OnEnable()
    {
        _connectionSystem.ConnectionResult += ConnectionStatusChanged;
        connectionCheckStatusText.SetLocalizedString(connectionChecking);
    }

    private void OnDisable()
    {
        _connectionSystem.ConnectionResult -= ConnectionStatusChanged;
    }

    private void ConnectionStatusChanged(bool connected)
    {
        if (connected)
        {
            connectionCheckStatusText.SetLocalizedString(connectionSuccess);
        }
        else
        {
            connectionCheckStatusText.SetLocalizedString(connectionFailure);
        }

        // The wait lets the success or failure text stay on screen before the version check or the
        // offline popup replaces the flow.
        StartCoroutine(ConnectionEventDelay(connected));
    }

    private void OnConnectionEstablished()
    {
        _connectionSystem.CheckVersion(OnVersionCheckFinished);
    }

    private void OnVersionCheckFinished(DataRequestResult<string> result)
    {
        if (result.success)
        {
            string versionToCheck = result.data;
            string currentClientVersion = Application.version;

            if (StringUtility.AreEqualVersions(currentClientVersion, versionToCheck))
            {
                onConnectionCheckSuccess?.Invoke();
            }
            else
            {
                // Debug builds and runs started with the -debug argument accept a mismatching
                // version and continue as if it matched.
                if (Debug.isDebugBuild || EchoApp.HasCommandLineArgument("-debug"))
                {
                    onConnectionCheckSuccess?.Invoke();
                }
                else
                {
                    Debug.Log($"Current version {currentClientVersion} is not equal to remote version {versionToCheck}. Opening update popup.");
                    EchoApp.ClearFileCache();
                
                    OnVersionFailedPopup();
                }
            }
        }
        else
        {
            // A failed version request is treated the same as being offline, raising
            // onConnectionCheckFail without any popup.
            OnConnectionFailed();
        }
    }

    /// <summary>
    /// Uses the nearest MenuManagerBase among the parents. Without one, or without its default
    /// popup, the application quits through OnVersionCheckFailed.
    /// </summary>
    protected virtual void OnVersionFailedPopup()
    {
        MenuManagerBase menu = GetComponentInParent<MenuManagerBase>();

        if(menu != null && menu.defaultPopup != null)
        {
            menu.defaultPopup.OpenWithLocalizedText(_newVersionAvailableTitle, _newVersionAvailableText, false);
            menu.defaultPopup.onButtonConfirm += OnVersionCheckDownload;
        }
        else
        {
            OnVersionCheckFailed();
        }
    }

    /// <summary>
    /// Bound to the update popup's confirm button: it opens the download page in the system browser
    /// and then quits.
    /// </summary>
    protected void OnVersionCheckDownload()
    {
        Application.OpenURL("https://www.downloads.example/download");
        Application.Quit();
    }

    protected void OnVersionCheckFailed()
    {
        Debug.Log("Version check failed. Closing application.");
        Application.Quit();
    }

    private IEnumerator ConnectionEventDelay(bool connected)
    {
        yield return new WaitForSeconds(connectionStatusEventDelay);

        if (connected)
        {
            OnConnectionEstablished();
        }
        else
        {
            // When offline with a popup available, the failure event waits for the user to
            // confirm; without a popup it fires right after the delay.
            MenuManagerBase menu = GetComponentInParent<MenuManagerBase>();

            if(menu != null && menu.defaultPopup != null)
            {
                menu.defaultPopup.OpenWithLocalizedText(offlinePopupTitle, offlinePopupText, false);
                menu.defaultPopup.onButtonConfirm += OnConnectionFailed;
            }
            else
            {
                OnConnectionFailed();
            }
        }
    }

    private void OnConnectionFailed()
    {
        onConnectionCheckFail?.Invoke();
    }

    /// <summary>
    /// Starts a new check, whose result returns through ConnectionResult to ConnectionStatusChanged
    /// while this component is enabled.
    /// </summary>
    public void CheckConnection()
    {
        _connectionSystem.CheckConnection();
    }
}
