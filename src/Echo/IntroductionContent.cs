/*
 * Shows an introduction popup with a title, text and a bar that empties over a given time, then
 * calls the supplied callback; the popup stays visible until HideIntroductionPopup is called.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo
{
    public class IntroductionContent : MonoBehaviour
    {
        [Header("Introduction Popup")]
        [SerializeField]
        private FadeableElement introductionPopup;
        [SerializeField]
        private TMP_Text introductionPopupTitle;
        [SerializeField]
        private TMP_Text introductionPopupText;
        [SerializeField]
        private Image introductionPopupBar;
        [SerializeField]
        private TMP_Text introductionPopupBarText;

        public void StartIntroductionWithText(string title, string text, float time, Action completed)
        {
            introductionPopupTitle.text = title;
            introductionPopupText.text = text;
            introductionPopupBarText.text = "";

            introductionPopup.Enable(false);

            // LeanTween drives the fill from 1 to 0 over time seconds; with 4 s the bar is at 0.5
            // after 2 s. completed runs when it reaches 0.
            LeanTween.value(gameObject, UpdateIntroductionPopupBar, 1f, 0, time).setOnComplete(completed);
        }

        public void HideIntroductionPopup()
        {
            introductionPopup.Disable(false);
        }

        private void UpdateIntroductionPopupBar(float value)
        {
            introductionPopupBar.fillAmount = value;
        }
    }
}
