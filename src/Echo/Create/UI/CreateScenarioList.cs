using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// The scenario browser's list: the rows of the live, concept or template scenarios, as the
    /// list's tab toggles choose (live at first).
    /// </summary>
    public class CreateScenarioList : MonoBehaviour
    {
        [SerializeField] private ScenarioBrowserManager _browser;
        [SerializeField] private GameObject _entryPrefab;
        [SerializeField] private Transform _content;
        [SerializeField] private ToggleGroup _toggleGroup;
        [SerializeField] private GameObject _loadingIndicator;

        private readonly List<ScenarioListEntry> _entries = new List<ScenarioListEntry>();
        private List<ScenarioEntry> _currentList;

        /// <summary>
        /// Hides the rows behind the loading indicator until the list is filled.
        /// </summary>
        public void SetLoadingStyle()
        {
            _loadingIndicator.SetActive(true);
            _content.gameObject.SetActive(false);
        }

        public void FillScenarioListByCurrentType()
        {
            _currentList ??= _browser.liveScenarioEntryList;
            foreach (ScenarioListEntry entry in _entries)
            {
                Destroy(entry.gameObject);
            }
            _entries.Clear();

            foreach (ScenarioEntry scenarioEntry in _currentList)
            {
                var entry = Instantiate(_entryPrefab, _content).GetComponent<ScenarioListEntry>();
                entry.Initialize(scenarioEntry, _browser, _toggleGroup);
                _entries.Add(entry);
            }

            _loadingIndicator.SetActive(false);
            _content.gameObject.SetActive(true);
        }

        /// <summary>
        /// Selects the shown row of that scenario, if there is one.
        /// </summary>
        public void SelectListEntryUsingIdentifier(string scenarioIdentifier)
        {
            ScenarioListEntry entry = _entries.Find(e => e.scenarioEntryData.data.scenarioIdentifier == scenarioIdentifier);
            if (entry == null) return;
            entry.SetSelectedState(true);
            _browser.SelectScenario(entry);
        }

        public void FilterScenarioListByLive(bool selected) => Filter(selected, _browser.liveScenarioEntryList);

        public void FilterScenarioListByConcept(bool selected) => Filter(selected, _browser.conceptScenarioEntryList);

        public void FilterScenarioListByTemplate(bool selected) => Filter(selected, _browser.templateScenarioEntryList);

        private void Filter(bool selected, List<ScenarioEntry> list)
        {
            if (!selected) return;
            _currentList = list;
            FillScenarioListByCurrentType();
        }
    }
}
