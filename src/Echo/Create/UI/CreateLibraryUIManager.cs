/*
 * Switches the library panel between a no-selection page, the browser and three information pages,
 * and supplies the browser with its group data. Opening the browser rebuilds the group entry list
 * from the loaded interactable groups, and the browser then asks
 * `GetInteractableGroupEntriesForScenario` which of those have interactables for the current
 * scenario's model. Selecting an information page hides the browser; selecting the browser hides
 * the information pages.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Echo.Scenario;

namespace Echo.Create.UI
{
    /// <summary>
    /// Toggles visibility of library pages within the menu system
    /// </summary>
    public class CreateLibraryUIManager : MonoBehaviour
    {
        #region Serialized Variables
        [Header("Pages")]
        [SerializeField] private GameObject _noSelectionPage;
        [SerializeField] public CreateLibraryBrowser _browser;
        [SerializeField] public CreateInteractableInformationPage _InteractablePage;
        [SerializeField] private CreateCharacterInformationPage _characterPage;
        [SerializeField] private RelationLinkInformationPage _relationLinkPage;
        #endregion

        #region Private Variables
        /// <summary>
        /// Filled by `ReloadInteractableGroupEntries` and read by the browser through
        /// `GetInteractableGroupEntriesForScenario`.
        /// </summary>
        public readonly List<InteractableGroupEntry> interactableGroupEntries = new List<InteractableGroupEntry>();
        #endregion
        #region Properties
        public CreateLibraryBrowser Browser => _browser;
        public CreateInteractableInformationPage InteractablePage => _InteractablePage;
        public RelationLinkInformationPage RelationLinkPage => _relationLinkPage;
        #endregion
        #region Callbacks
        /// <summary>
        /// Selecting shows and initializes the relation link page and hides the no-selection page
        /// and the browser; deselecting only hides the page and shows the no-selection page.
        /// </summary>
        public void OpenRelationLinkInformationPage(bool selected)
        {
            _noSelectionPage.SetActive(!selected);
            _relationLinkPage.gameObject.SetActive(selected);

            if (selected)
                _relationLinkPage.Initialize();

            // The non-short-circuit & evaluates both sides but gives the same result as &&.
            if (_browser.gameObject.activeInHierarchy & selected)
                _browser.gameObject.SetActive(false);
        }
        public void OpenCharacterInformationPage(bool selected)
        {
            _noSelectionPage.SetActive(!selected);
            _characterPage.gameObject.SetActive(selected);

            if (selected)
                _characterPage.Initialize();

            if (_browser.gameObject.activeInHierarchy & selected)
                _browser.gameObject.SetActive(false);
        }

        public void OpenInteractableInformationPage(bool selected)
        {
            _noSelectionPage.SetActive(!selected);
            _InteractablePage.gameObject.SetActive(selected);

            if (selected)
                _InteractablePage.Initialize();

            if (_browser.gameObject.activeInHierarchy & selected)
                _browser.gameObject.SetActive(false);
        }

        /// <summary>
        /// The group entries are reloaded and the browser reinitialized on every call, whether or
        /// not the browser is being selected; reloading must come first because the browser's
        /// refresh reads the reloaded list.
        /// </summary>
        public void OpenBrowserPage(bool selected)
        {
            _noSelectionPage.SetActive(!selected);

            if (_InteractablePage.gameObject.activeInHierarchy & selected)
                _InteractablePage.gameObject.SetActive(false);
            if (selected)
            {
                _characterPage.gameObject.SetActive(false);
                _relationLinkPage.gameObject.SetActive(false);
            }

            _browser.gameObject.SetActive(selected);
            ReloadInteractableGroupEntries();
            _browser.InitializeInteractableGroupEntries();
        }
        #endregion
        /// <summary>
        /// Matches each loaded group against (model identifier, group id) tuples, keeping groups
        /// whose tuple has an empty identifier or the scenario's model; the set stores a group
        /// matched by several tuples only once. The set's order is not guaranteed, and the browser
        /// sorts the result by name.
        /// </summary>
        public InteractableGroupEntry[] GetInteractableGroupEntriesForScenario(ScenarioData scenarioData)
        {
            var creationData = EchoCreate.interactables.GetLoadedCreationData();
            var tuples = InteractableUtility.ToModelIdentifierGroup(EchoCreate.interactables.GetLoadedInteractables(), creationData);
            var entries = new HashSet<InteractableGroupEntry>();

            foreach (var entry in interactableGroupEntries)
            {
                for (int i = 0; i < tuples.Length; i++)
                {
                    var tuple = tuples[i];
                    if ((string.IsNullOrEmpty(tuple.Item1) || tuple.Item1 == scenarioData.modelIdentifier) && entry.data.id == tuple.Item2)
                        entries.Add(entry);
                }
            }

            return entries.ToArray();
        }

        private void ReloadInteractableGroupEntries()
        {
            interactableGroupEntries.Clear();

            foreach (var group in EchoCreate.interactables.GetLoadedInteractableGroups())
            {
                // Builds one folder entry per loaded group, named after its content name.
                var groupCopy = group;
                interactableGroupEntries.Add(new InteractableGroupEntry
                {
                    name = groupCopy.groupContent.name,
                    isFolder = true,
                    data = groupCopy
                });
            }
        }
    }
}
