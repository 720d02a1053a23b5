/*
 * Replaces the base version-mismatch popup with in-scene VR objects showing the localized update
 * text. Here confirming quits the application instead of opening the download page.
 */
using Echo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExploreVRConnectionUIManager : ConnectionUIManager
{
    [Header("VR Popup References")]
    [SerializeField] private GameObject _popupWindowObject;
    [SerializeField] private GameObject _popupButtonsObject;
    [SerializeField] private Button _popupConfirmButton;
    [SerializeField] private TMP_Text _popupDescriptionText;

    protected override void OnVersionFailedPopup()
    {
        _popupWindowObject.SetActive(true);
        _popupButtonsObject.SetActive(true);
        _popupConfirmButton.onClick.AddListener(OnVersionCheckFailed);
        _popupDescriptionText.SetLocalizedString(_newVersionAvailableText);
    }
}
