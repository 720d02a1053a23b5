/*
 * Runs the content step of the Explore app. It checks for catalog updates, asks whether to
 * download new addressable content, and then downloads or loads it while showing progress.
 * LoadContent starts a callback chain: offline it loads local content at once; online it checks
 * catalogs, downloads updated ones, queries the download size, and then either prompts or loads
 * directly. Prompts and error feedback use in-scene objects in VR mode and the menu's default
 * popup otherwise. Each path ends in onContentUpdateComplete, onContentUpdateDecline or
 * onContentLoadFail.
 */
using System.Collections;
using System.Text;
using Echo;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.Shared.Api;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;


public class ExploreGuestContentUIManager : MonoBehaviour
{
    [Header("Content Load Objects")]
    [SerializeField] private TMP_Text contentLoadStatusText;
    [SerializeField] private GameObject contentLoadStatusBar;
    [SerializeField] private Image contentLoadStatusBarProgress;
    [SerializeField] private TMP_Text contentLoadStatusBarText;
    [SerializeField] private Button contentLoadStatusButtonConfirm;
    [SerializeField] private Button contentLoadStatusButtonCancel;
    [Header("VR Components")]
    [SerializeField] private GameObject contentLoadVRPopupWindow;
    [SerializeField] private TMP_Text contentLoadVRPopupText;

    [Header("Content Status")]
    [SerializeField] private LocalizedString contentStatusChecking;
    [SerializeField] private LocalizedString contentStatusFound;
    [SerializeField] private LocalizedString contentStatusDownloading;
    [SerializeField] private LocalizedString contentStatusProcessing;
    [SerializeField] private LocalizedString contentStatusCompleted;
    [SerializeField] private LocalizedString contentStatusLoadFail;
    [Header("Timing")]
    [SerializeField] private float contentLoadStatusEventDelay = 0.5f;
    [Header("Content Popup")]
    [SerializeField] private LocalizedString contentPopupTitle;
    [SerializeField] private LocalizedString contentPopupTextFilesize;
    [SerializeField] private LocalizedString contentPopupTextRequirement;
    [SerializeField] private LocalizedString contentPopupTextConfirmation;
    [SerializeField] private LocalizedString contentPopupErrorTitle;
    [SerializeField] private LocalizedString contentPopupErrorText;

    [Header("General Localization")]
    [SerializeField] private LocalizedStringTable _stringTable;

    [Header("References")]
    [SerializeField] private ExploreMenuManager _menuManager;

    [Header("Content Update Events")]
    public UnityEvent onContentUpdateComplete;
    public UnityEvent onContentUpdateDecline;
    public UnityEvent onContentLoadFail;

    private ConnectionSystem _connectionSystem;
    private ContentSystem _contentSystem;
    private AddressableContentSystem _addressableContent;
    private ExploreMultiplayerSystem _multiplayer;

    private void Awake()
    {
        _connectionSystem = EchoApp.GetSharedSystem<ConnectionSystem>();
        _contentSystem = EchoApp.GetSharedSystem<ContentSystem>();
        _addressableContent = EchoApp.GetSharedSystem<AddressableContentSystem>();
        _multiplayer = EchoApp.GetSharedSystem<ExploreMultiplayerSystem>();
    }

    private void OnEnable()
    {
        contentLoadStatusText.SetLocalizedString(contentStatusChecking);
        contentLoadStatusBar.SetActive(false);
    }

    /// <summary>
    /// Catalogs must already be loaded; if they are not, the same failure path used for network
    /// errors runs and nothing else happens.
    /// </summary>
    public void LoadContent()
    {
        if (!_addressableContent.HasLoadedCatalogs)
        {
            Debug.LogError("Content catalogs should be loaded before loading content. Something went wrong in the loading process.");
            OnContentUpdateFailed("Missing content catalogs.");
            return;
        }

        // Without a connection every update check is skipped, so whatever content is present
        // locally is loaded as is.
        if (!_connectionSystem.HasConnection)
        {
            Debug.Log("No connection. Loading addressable content...");
            LoadAddressableContent();
        }
        else
        {
            Debug.Log("Checking for updates...");
            _addressableContent.GetUpdatedCatalogs(OnUpdatedCatalogRetrievalFinished);
        }
    }

    private void OnUpdatedCatalogRetrievalFinished(DataRequestResult<string[]> result)
    {
        if (result.success)
        {
            string[] catalogIds = result.data;

            // An empty array means every catalog is current, so the size check runs at once.
            // Otherwise the listed catalogs are downloaded first, and
            // OnUpdatedCatalogDownloadFinished runs the same size check.
            if (catalogIds.Length <= 0)
            {
                Debug.Log("No updated catalogs found. Checking addressable content update...");
                _addressableContent.GetDownloadSize(OnAddressableContentDownloadSizeReceived);
            }
            else
            {
                Debug.Log($"Found {catalogIds.Length} updated catalogs. Downloading updated catalogs...");
                _addressableContent.DownloadUpdatedCatalogs(catalogIds, OnUpdatedCatalogDownloadFinished);
            }
        }
        else
        {
            Debug.LogError($"Failed to receive updated catalogs.");
            OnContentUpdateFailed(result.error);
        }
    }

    private void OnUpdatedCatalogDownloadFinished(RequestResult result)
    {
        if (result.success)
        {
            Debug.Log("Downloaded updated catalogs. Checking addressable content update...");
            _addressableContent.GetDownloadSize(OnAddressableContentDownloadSizeReceived);
        }
        else
        {
            Debug.LogError("Failed to download updated catalogs.");
            OnContentUpdateFailed(result.error);
        }
    }

    /// <summary>
    /// A successful result with no value means nothing needs downloading, so content loads
    /// directly. Any value opens the prompt, even zero, which would read 0.00 MB.
    /// </summary>
    private void OnAddressableContentDownloadSizeReceived(DataRequestResult<long?> result)
    {
        if (result.success)
        {
            long? byteSize = result.data;

            if (byteSize.HasValue)
            {
                Debug.Log($"Available content to download found (Byte Size: {byteSize.Value}). Prompting user...");
                contentLoadStatusText.SetLocalizedString(contentStatusFound);
                // The prompt is built in a coroutine because each localized string is fetched
                // through a yield.
                StartCoroutine(DisplayAddressableContentUpdateRoutine(byteSize.Value));
            }
            else
            {
                Debug.Log("No content to download. Loading addressable content...");
                LoadAddressableContent();
            }
        }
        else
        {
            Debug.LogError("Failed to receive download size.");
            OnContentUpdateFailed(result.error);
        }
    }

    /// <summary>
    /// Shared failure sink for every request error in the chain and for the Failed event of content
    /// operations. It hides the progress bar and shows the failure status.
    /// </summary>
    private void OnContentUpdateFailed(string reason)
    {
        Debug.LogError($"Content update failed: {reason}");

        contentLoadStatusBar.SetActive(false);
        contentLoadStatusText.SetLocalizedString(contentStatusLoadFail);

        // In VR no popup is shown: onContentLoadFail fires after contentLoadStatusEventDelay
        // seconds. On desktop the event waits until the user confirms the error popup.
        if (EchoExplore.CurrentExploreMode == ExploreMode.VR)
        {
            StartCoroutine(OnContentPopupErrorConfirmedWithDelay());
        }
        else
        {
            DisplayDesktopFeedback();
        }

        void DisplayDesktopFeedback()
        {
            _menuManager.defaultPopup.OpenWithLocalizedText(contentPopupErrorTitle, contentPopupErrorText, false);
            _menuManager.defaultPopup.onButtonConfirm += OnContentPopupErrorConfirmed;
        }
    }

    private IEnumerator OnContentPopupErrorConfirmedWithDelay()
    {
        yield return new WaitForSeconds(contentLoadStatusEventDelay);
        OnContentPopupErrorConfirmed();
    }


    private void OnContentPopupErrorConfirmed()
    {
        onContentLoadFail?.Invoke();
    }


    /// <summary>
    /// Differs from LoadAddressableContent only in which ContentSystem method builds the operation.
    /// Both select content through organization info copied from the multiplayer system's
    /// SharedAddressableInfo and attach the same handlers.
    /// </summary>
    private void DownloadAddressableContent()
    {
        contentLoadStatusBar.SetActive(true);

        // get the selected scenario content
        UserInOrganization organizationInfo = new UserInOrganization().SetProperties(_multiplayer.SharedAddressableInfo);
        ContentLoadOperation contentDownloadOperation = _contentSystem.DownloadAddressableContent(organizationInfo);
        // All handlers and the string table are attached before Start, so they are in place for
        // the operation's first reports.
        SubscribeDefaultOperationEvents(contentDownloadOperation);
        contentDownloadOperation.Finished += OnAddressableContentLoadFinished;
        contentDownloadOperation.Localize(_stringTable);
        contentDownloadOperation.Start();
    }

    private void LoadAddressableContent()
    {
        contentLoadStatusBar.SetActive(true);

        // get the selected scenario content
        UserInOrganization organizationInfo = new UserInOrganization().SetProperties(_multiplayer.SharedAddressableInfo);
        ContentLoadOperation operation = _contentSystem.LoadAddressableContent(organizationInfo);
        SubscribeDefaultOperationEvents(operation);
        operation.Finished += OnAddressableContentLoadFinished;
        operation.Localize(_stringTable);
        operation.Start();
    }

    /// <summary>
    /// Both the download and the plain load end here, hiding the bar and raising
    /// onContentUpdateComplete.
    /// </summary>
    private void OnAddressableContentLoadFinished()
    {
        contentLoadStatusBar.SetActive(false);
        contentLoadStatusText.SetLocalizedString(contentStatusCompleted);
        onContentUpdateComplete?.Invoke();
    }

    /// <summary>
    /// Operation status text goes to the bar's own label, while OperationChanged text replaces the
    /// main status line.
    /// </summary>
    private void OnContentDownloadOperationStatusChanged(string newStatus)
    {
        contentLoadStatusBarText.text = newStatus;
    }

    /// <summary>
    /// Written straight to fillAmount, which Unity clamps to 0..1, so 0.5 shows a half-filled bar.
    /// </summary>
    private void OnContentDownloadPercentageChanged(float newPercentage)
    {
        contentLoadStatusBarProgress.fillAmount = newPercentage;
    }

    private void OnContentDownloadOperationChanged(string newOperation)
    {
        contentLoadStatusText.text = newOperation;
    }

    /// <summary>
    /// Adds the default operation events to the target content load operation.
    /// </summary>
    /// <param name="operation">Target content load operation</param>
    private void SubscribeDefaultOperationEvents(ContentLoadOperation operation)
    {
        operation.OperationChanged += OnContentDownloadOperationChanged;
        operation.OperationStatusChanged += OnContentDownloadOperationStatusChanged;
        operation.PercentageChanged += OnContentDownloadPercentageChanged;
        operation.Failed += OnContentUpdateFailed;
    }

    /// <summary>
    /// Displays a download confirmation message for downloading the missing addressable content for the selected scenario.
    /// </summary>
    /// <param name="downloadSize">Size of the content to download, in bytes.</param>
    private IEnumerator DisplayAddressableContentUpdateRoutine(long downloadSize)
    {
        var builder = new StringBuilder();
        yield return BuildContentPopupUpdateText(downloadSize, builder);

        string popupText = builder.ToString();

        // In VR the text goes into an in-scene window and its confirm and cancel buttons are
        // shown. On desktop the default popup's confirm and cancel call the accept and decline
        // handlers below.
        if (EchoExplore.CurrentExploreMode == ExploreMode.VR)
        {
            contentLoadVRPopupText.text = popupText;
            contentLoadVRPopupWindow.SetActive(true);
            contentLoadStatusButtonConfirm.gameObject.SetActive(true);
            contentLoadStatusButtonCancel.gameObject.SetActive(true);
        }
        else
        {
            _menuManager.defaultPopup.OpenWithLocalizedText(contentPopupTitle, popupText, true);
            _menuManager.defaultPopup.onButtonConfirm += OnAddressableContentUpdateAccepted;
            _menuManager.defaultPopup.onButtonCancel += OnAddressableContentUpdateDeclined;
        }
    }

    /// <summary>
    /// In VR mode it first hides the prompt window and its buttons, then starts the download. The
    /// desktop popup needs no cleanup here.
    /// </summary>
    public void OnAddressableContentUpdateAccepted()
    {
        Debug.Log("Accepted content update. Downloading addressable content...");

        if (EchoExplore.CurrentExploreMode == ExploreMode.VR)
        {
            contentLoadVRPopupWindow.SetActive(false);
            contentLoadStatusButtonConfirm.gameObject.SetActive(false);
            contentLoadStatusButtonCancel.gameObject.SetActive(false);
        }

        DownloadAddressableContent();
    }

    /// <summary>
    /// Declining skips both download and load; only onContentUpdateDecline is raised and the status
    /// text is left at the found message.
    /// </summary>
    public void OnAddressableContentUpdateDeclined()
    {
        Debug.Log("Declined content update. Skipping download...");

        if (EchoExplore.CurrentExploreMode == ExploreMode.VR)
        {
            contentLoadVRPopupWindow.SetActive(false);
            contentLoadStatusButtonConfirm.gameObject.SetActive(false);
            contentLoadStatusButtonCancel.gameObject.SetActive(false);
        }

        onContentUpdateDecline?.Invoke();
    }

    /// <summary>
    /// Produces three lines: the requirement text, then the filesize label followed by the size,
    /// then the confirmation text.
    /// </summary>
    private IEnumerator BuildContentPopupUpdateText(long downloadSize, StringBuilder builder)
    {
        // requirement
        yield return LocalizationUtility.AppendLocalizedString(builder, contentPopupTextRequirement);
        builder.Append('\n');

        // filesize
        yield return LocalizationUtility.AppendLocalizedString(builder, contentPopupTextFilesize);

        // Bytes are divided by 1024 twice and shown with two decimals: 5,242,880 bytes gives 5.00
        // MB, and 1,500,000 bytes gives 1.43 MB.
        double mb = downloadSize / 1024d / 1024d;
        builder.Append($"{mb:F2} MB");
        builder.Append('\n');

        // confirmation
        yield return LocalizationUtility.AppendLocalizedString(builder, contentPopupTextConfirmation);
    }
}
