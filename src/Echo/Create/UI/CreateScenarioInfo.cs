/*
 * Shows the selected scenario's title, description, model name, date, thumbnail and interactables,
 * and turns finished edits of the title and description fields into events. SetInfo must run
 * before RestoreTitle, which reads the entry SetInfo stores.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// The scenario browser's panel about the selected scenario; finishing an edit of its title
    /// or description raises the matching event.
    /// </summary>
    public class CreateScenarioInfo : MonoBehaviour
    {
        public event Action<string> ScenarioTitleEdited;
        public event Action<string> ScenarioDescriptionEdited;

        public CreateScenarioInteractablesList scenarioInteractablesList;

        [SerializeField] private TMP_InputField _titleInput;
        [SerializeField] private TMP_InputField _descriptionInput;
        [SerializeField] private TMP_Text _modelName;
        [SerializeField] private TMP_Text _date;
        [SerializeField] private RawImage _thumbnail;

        public ScenarioEntry DisplayedEntry { get; private set; }

        private void Awake()
        {
            // Listeners get the field's final text when editing ends, not on every keystroke.
            _titleInput.onEndEdit.AddListener(title => ScenarioTitleEdited?.Invoke(title));
            _descriptionInput.onEndEdit.AddListener(description => ScenarioDescriptionEdited?.Invoke(description));
        }

        public void SetInfo(ScenarioEntry entry)
        {
            // Stored before RestoreTitle runs, because RestoreTitle reads the title from this
            // entry.
            DisplayedEntry = entry;
            RestoreTitle();
            // Filled without notifying, so showing an entry does not look like a user edit.
            _descriptionInput.SetTextWithoutNotify(entry.data.scenarioContent.meta.description);
            _modelName.text = entry.modelName;
            _date.text = entry.date;
            _thumbnail.texture = entry.thumbnail;
            scenarioInteractablesList.Show(entry.data.scenarioContent.interactables);
        }

        /// <summary>
        /// Puts the stored title back in the title field.
        /// </summary>
        public void RestoreTitle()
        {
            // DisplayedEntry is null until SetInfo has run, so calling this earlier throws.
            _titleInput.SetTextWithoutNotify(DisplayedEntry.data.scenarioContent.meta.title);
        }
    }
}
