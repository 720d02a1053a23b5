using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo
{
    /// <summary>
    /// A shared message popup with a confirm button and, when closeable, a cancel button. Each
    /// opening starts without handlers; a button closes the popup before it runs its handler, so
    /// the handler may open the popup again.
    /// </summary>
    public class Popup : MonoBehaviour
    {
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _bodyText;
        [SerializeField] private Button _confirmButton;
        [SerializeField] private Button _cancelButton;

        public Action onButtonConfirm;
        public Action onButtonCancel;

        private void Awake()
        {
            _confirmButton.onClick.AddListener(Confirm);
            _cancelButton.onClick.AddListener(Cancel);
        }

        public void OpenWithLocalizedText(LocalizedString title, LocalizedString text, bool closeable = true)
        {
            OpenWithLocalizedText(title, text.GetLocalizedString(), closeable);
        }

        public void OpenWithLocalizedText(LocalizedString title, string text, bool closeable)
        {
            onButtonConfirm = null;
            onButtonCancel = null;
            _titleText.SetLocalizedString(title);
            _bodyText.text = text;
            _confirmButton.gameObject.SetActive(true);
            _cancelButton.gameObject.SetActive(closeable);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows the texts without buttons while the popup runs the routine, then hands itself to
        /// onComplete. A routine that throws ends there, without onComplete.
        /// </summary>
        public void OpenForRoutineLocalized(LocalizedString title, LocalizedString text, IEnumerator routine, Action<Popup> onComplete)
        {
            OpenWithLocalizedText(title, text, false);
            _confirmButton.gameObject.SetActive(false);
            StartCoroutine(RunRoutine(routine, onComplete));
        }

        private IEnumerator RunRoutine(IEnumerator routine, Action<Popup> onComplete)
        {
            yield return routine;
            onComplete(this);
        }

        public void Close()
        {
            onButtonConfirm = null;
            onButtonCancel = null;
            gameObject.SetActive(false);
        }

        private void Confirm()
        {
            Action handler = onButtonConfirm;
            Close();
            handler?.Invoke();
        }

        private void Cancel()
        {
            Action handler = onButtonCancel;
            Close();
            handler?.Invoke();
        }
    }
}
