/*
 * Shows one scenario as a row of the browser's list and tells the manager when its toggle turns
 * on. Initialize fills the labels and joins the row to the list's toggle group.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// A row of the scenario browser's list; choosing it tells its manager.
    /// </summary>
    public class ScenarioListEntry : MonoBehaviour
    {
        public ScenarioEntry scenarioEntryData;

        [SerializeField] private Toggle _toggle;
        [SerializeField] private TMP_Text _title;
        [SerializeField] private TMP_Text _modelName;
        [SerializeField] private TMP_Text _date;
        [SerializeField] private RawImage _thumbnail;

        public void Initialize(ScenarioEntry entry, IScenarioListEntryManager manager, ToggleGroup group)
        {
            scenarioEntryData = entry;
            _title.text = entry.data.scenarioContent.meta.title;
            _modelName.text = entry.modelName;
            _date.text = entry.date;
            _thumbnail.texture = entry.thumbnail;
            _toggle.group = group;
            // Only turning on is reported; the group turning this row off does nothing.
            _toggle.onValueChanged.AddListener(selected =>
            {
                if (selected) manager.SelectScenario(this);
            });
        }

        public void SetSelectedState(bool selected)
        {
            // Sets the toggle without raising onValueChanged, so no SelectScenario call follows.
            _toggle.SetIsOnWithoutNotify(selected);
        }
    }
}
