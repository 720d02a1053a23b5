/*
 * A row of the dashboard's scenario list that shows a scenario's title, description, model
 * thumbnail and character icon. Its select, edit and delete actions go through the
 * MyEchoMenuManager found among its parents in Awake, reaching the dashboard or the wizard.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Echo.Shared;

namespace Echo.My.UI
{
    public class MyEchoScenarioListEntry : MonoBehaviour
    {
        [Header("Tile Components")]
        [SerializeField] private Image _scenarioModelImage;
        [SerializeField] private Image _scenarioCharacterImage;
        [SerializeField] private TMP_Text _scenarioCharacterNameText;
        [SerializeField] private TMP_Text _scenarioSummaryText;
        [SerializeField] private GameObject _buttons;

        private AICharacterScenarioEntry _scenarioEntryData;
        private MyEchoMenuManager _menuManager;
        public AICharacterScenarioEntry EntryData => _scenarioEntryData;

        private void Awake()
        {
            _menuManager = GetComponentInParent<MyEchoMenuManager>();
        }

        public void SelectScenario()
        {
            Debug.Log("Selected scenario: " + _scenarioEntryData.data.scenarioContent.meta.title);
            _menuManager.Dashboard.SetSelectedScenario(this);
        }

        /// <summary>
        /// This must run before SelectScenario, EditScenario or DeleteScenario, since they all read
        /// _scenarioEntryData.
        /// </summary>
        public void SetEntryData(AICharacterScenarioEntry entryData)
        {
            _scenarioEntryData = entryData;
            SetNameAndSummary();
            // A sprite is built from the thumbnail texture on every call.
            _scenarioModelImage.sprite = entryData.thumbnail.TextureToSprite();
            _scenarioCharacterImage.sprite = entryData.avatarIcon;
        }

        public void EditScenario()
        {
            // The row's buttons are hidden before the wizard opens for this scenario's data.
            _buttons.SetActive(false);
            _menuManager.OpenScenarioWizardInEditingMode(_scenarioEntryData);
        }

        public void DeleteScenario()
        {
            _menuManager.Dashboard.DeleteScenario(this);
        }

        private void SetNameAndSummary()
        {
            string name = _scenarioEntryData.data.scenarioContent.meta.title;
            string description = _scenarioEntryData.data.scenarioContent.meta.description;

            // A null or empty title shows a placeholder, while the description is shown as given.
            if (string.IsNullOrEmpty(name))
            {
                name = "<MISSING NAME>";
            }

            _scenarioCharacterNameText.text = name;
            _scenarioSummaryText.text = description;
        }

        /// <summary>
        /// Only CUSTOM and INSTRUCTOR have display names, and every other preset yields an empty
        /// string.
        /// </summary>
        public static string GetDisplayNameForAICharacterPreset(AICharacterPreset preset)
        {
            switch (preset)
            {
                case AICharacterPreset.CUSTOM:
                    return "Custom Preset";
                case AICharacterPreset.INSTRUCTOR:
                    return "Instructor";
                default:
                    return string.Empty;
            }
        }
    }
}
