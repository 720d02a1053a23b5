/*
 * Downloads the organisation's content for the signed-in user and mirrors the download's progress
 * in a status text and bar. LoadContent subscribes to the operation's events before starting it,
 * so the first updates are already shown; the operation name, status text and percentage each go
 * to their own element. On success the bar is hidden, a success text is shown and
 * onContentLoadSuccess is raised. On failure a popup shows the reason, and onContentLoadFail is
 * raised only once the user confirms that popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Echo
{
    public class MyEchoContentUIManager : MonoBehaviour
    {
        [Header("Content Load Objects")]
        [SerializeField]
        private TMP_Text _contentLoadStatusText;
        [SerializeField]
        private GameObject _contentLoadStatusBar;
        [SerializeField]
        private Image _contentLoadStatusBarProgress;
        [SerializeField]
        private TMP_Text _contentLoadStatusBarText;

        [Header("Localization")]
        [SerializeField]
        private LocalizedStringTable _stringTable;
        [SerializeField]
        private LocalizedString _contentLoadFailTitle;
        [SerializeField]
        private LocalizedString _contentLoadFailText;
        [SerializeField]
        private LocalizedString _contentLoadSuccessText;

        [Header("Content Load Events")]
        public UnityEvent onContentLoadSuccess;
        public UnityEvent onContentLoadFail;

        private MyEchoMenuManager _menuManager;
        private Networking.ContentLoadOperation _downloadOperation;

        private void Awake()
        {
            _menuManager = GetComponentInParent<MyEchoMenuManager>();
        }

        private void OnUpdateFailedAccepted()
        {
            onContentLoadFail?.Invoke();
        }

        public void LoadContent()
        {
            UserInOrganization user = MyEcho.authentication.currentUser;
            // The operation is created for the current user but does nothing until Start, which
            // comes after every handler is attached.
            _downloadOperation = MyEcho.content.DownloadOrganisationData(user);
            _downloadOperation.OperationChanged += OnContentDownloadOperationChanged;
            _downloadOperation.OperationStatusChanged += OnContentDownloadOperationStatusChanged;
            _downloadOperation.PercentageChanged += OnContentDownloadPercentageChanged;
            _downloadOperation.Failed += OnContentDownloadFailed;
            _downloadOperation.Finished += OnContentDownloadFinished;
            _downloadOperation.Localize(_stringTable);
            _contentLoadStatusBar.SetActive(true);
            _downloadOperation.Start();
        }

        private void OnContentDownloadOperationStatusChanged(string newStatus)
        {
            _contentLoadStatusBarText.text = newStatus;
        }

        private void OnContentDownloadPercentageChanged(float newPercentage)
        {
            // fillAmount works on a 0 to 1 scale, so a reported 0.45 shows the bar 45% full.
            _contentLoadStatusBarProgress.fillAmount = newPercentage;
        }

        private void OnContentDownloadOperationChanged(string newOperation)
        {
            _contentLoadStatusText.text = newOperation;
        }

        private void OnContentDownloadFailed(string reason)
        {
            _contentLoadStatusBar.SetActive(false);
            _contentLoadStatusText.SetLocalizedString(_contentLoadFailText);
            // The operation's reason string is shown as the popup message under the localised
            // title.
            _menuManager.defaultPopup.OpenWithLocalizedText(_contentLoadFailTitle, reason, false);
            // The fail event waits for the user's confirmation instead of firing together with the
            // failure.
            _menuManager.defaultPopup.onButtonConfirm += OnUpdateFailedAccepted;
        }

        private void OnContentDownloadFinished()
        {
            // Releases the finished operation before the success state is shown.
            _downloadOperation = null;
            _contentLoadStatusBar.SetActive(false);
            _contentLoadStatusText.SetLocalizedString(_contentLoadSuccessText);
            onContentLoadSuccess?.Invoke();
        }
    }
}
