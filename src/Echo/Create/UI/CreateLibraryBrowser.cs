/*
 * Drives a scrollable library browser with two levels: a sorted list of interactable groups, and
 * the creatable entries inside one chosen group. Opening a view releases the previous list objects
 * back to object pools, builds new ones from data taken from the scenario editor and the loaded
 * interactables, and pads the list with throwaway empty tiles up to a fixed count. A search query
 * hides, shows and reorders the objects already in the current view and redoes the padding, while
 * an empty query rebuilds the view. `_selectedGroup` records which level is showing, and every
 * path that switches level updates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Echo.Utilities;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
using UnityEngine.Events;
using Echo.Scenario;
using Echo.AI;

namespace Echo.Create.UI
{
    /// <summary>
    /// A component for navigating groups and objects to create placeable instances of objects from the model or to add
    /// driving behavior to existing objects. Objects are stored in a scroll view that handles drag initialization.
    /// The component also allows for searching through a selected scrollview to refind specific entries.
    /// </summary>
    public class CreateLibraryBrowser : MonoBehaviour
    {
        #region Serialized Variables

        /// <summary>
        /// Prefabs for the two pooled list object kinds and for the unpooled filler tile that pads
        /// short lists.
        /// </summary>
        [Header("Browser Prefabs")] 
        [SerializeField] private GameObject _interactableGroupListEntryPrefab;
        [SerializeField] private GameObject _libraryListEntryPrefab;
        [SerializeField] private GameObject _emptyLibraryListEntryPrefab;
        
        [Header("Browser Components")]
        [SerializeField] private GameObject _navigationSection;
        [SerializeField] private TMP_Text _selectedInteractableGroupTitle;
        [SerializeField] private ScrollRect _scrollView;
        
        [SerializeField] private GameObject _optionsSection;
        /// <summary>
        /// Only interactable while an open group uses a group image, so `OnImageSearchToggled` can
        /// rely on a selected group being present.
        /// </summary>
        [SerializeField] private Toggle _imageSearchToggle;
        
        [Header("Manager references")]
        [SerializeField] private CreateLibraryUIManager _libraryUIManager;
        [SerializeField] private ScenarioEditorUIManager _scenarioEditorUIManager;
        
        [SerializeField] private ImageSearch _imageSearch;
        
        [Header("Settings")]
        [SerializeField] private int _fullListCount = 11;
        /// <summary>
        /// Duration in seconds of the tween in `ScrollTowardsInteractableLibraryEntry`.
        /// </summary>
        [SerializeField] private float _autoScrollTime = 0.25f;
        
        [Header("Search")]
        [SerializeField] private int _maxSearchResults = 10;
        
        #endregion
        
        #region Private Variables
        
        /// <summary>
        /// Pooled group objects shown at the top level, kept in creation order; search reorders
        /// their siblings but not this list.
        /// </summary>
        private readonly List<GameObject> _interactableGroupEntryObjects = new List<GameObject>();
        /// <summary>
        /// Pooled library entry objects of the open group, kept in the order of
        /// `createDataEntries`.
        /// </summary>
        private readonly List<GameObject> _libraryEntryObjects = new List<GameObject>();
        /// <summary>
        /// Filler tiles; they are destroyed rather than pooled whenever the padding is rebuilt.
        /// </summary>
        private readonly List<GameObject> _emptyListEntryObjects = new List<GameObject>();
        /// <summary>
        /// Data for the open group, rebuilt by the group-specific loaders before objects are
        /// created from it.
        /// </summary>
        public readonly List<CreateDataEntry> createDataEntries = new List<CreateDataEntry>();
        /// <summary>
        /// Groups shown at the top level, with the two built-in groups at indices 0 and 1;
        /// `NavigateToGroup` looks groups up here.
        /// </summary>
        private readonly List<InteractableGroupEntry> _displayedGroupEntries = new List<InteractableGroupEntry>();

        private IObjectPool<GameObject> _libraryEntryObjectPool;
        private IObjectPool<GameObject> _interactableGroupEntryObjectPool;

        /// <summary>
        /// Null while the group list is shown and set while a group's entries are shown; search and
        /// empty-query handling branch on it.
        /// </summary>
        private InteractableGroup? _selectedGroup;

        /// <summary>
        /// Last row height computed by `CalculateScenarioTileSize`.
        /// </summary>
        private float _listEntryHeight = 70f;
        
        #endregion
        
        #region Initialization

        private void Awake()
        {
            // Unity's ObjectPool arguments are create, get, release and destroy callbacks,
            // collection check (releasing an object twice throws), default capacity 10 and max
            // size 1000.
            _libraryEntryObjectPool = new ObjectPool<GameObject>(CreateNewLibraryEntryObject,
                ObjectPoolCallback.Enable, ReleaseEntryObject, Destroy, true, 10, 1000);
            
            // Group objects use a custom get callback that moves them to the end of the content so
            // newly fetched entries follow each other in order.
            _interactableGroupEntryObjectPool = new ObjectPool<GameObject>(CreateNewInteractableGroupEntryObject,
                GetNewInteractableGroupEntryObject, ReleaseEntryObject, Destroy, true, 10, 1000);
        }

        private void OnEnable()
        {
            _imageSearchToggle.onValueChanged.AddListener(OnImageSearchToggled);
        }

        private void OnDisable()
        { 
            _imageSearchToggle.onValueChanged.RemoveListener(OnImageSearchToggled);
        }

        #endregion
        
        #region Search

        /// <summary>
        /// Filters the current level in place; an empty or null query rebuilds the current level
        /// from scratch, which restores full order and original padding.
        /// </summary>
        public void SortAndEnableItemsFromSearchQuery(string query)
        {
            // set to default, if query is empty
            if (string.IsNullOrEmpty(query))
            {
                // Rebuilding through `NavigateToGroup` reloads the group's entries, not just the
                // visibility of existing objects.
                if (_selectedGroup != null)
                    NavigateToGroup(_selectedGroup.Value.id);
                else
                    InitializeInteractableGroupEntries();

                return;
            }

            if (_selectedGroup != null)
                SortAndEnableItemsFromSearchQueryForLibraryEntries(query);
            else
                SortAndEnableItemsFromSearchQueryForInteractableGroups(query);
        }
        
        #endregion

        #region Browser Initialization

        /// <summary>
        /// Shows the top level. The order matters: old objects must be released before new ones are
        /// fetched, and the group list must be refreshed before objects are created from it.
        /// </summary>
        public void InitializeInteractableGroupEntries()
        {
            ClearBrowser();
            RefreshDisplayedGroupEntries();
            CreateInteractableGroupObjects(_displayedGroupEntries);
            
            ResetScrollPosition();

            _navigationSection.SetActive(false);
            _optionsSection.SetActive(false);
            _imageSearchToggle.interactable = false;

            // Cleared last so later searches and image toggles treat the browser as being at the
            // group level.
            _selectedGroup = null;
        }

        /// <summary>
        /// Marks the list object whose data is the given entry (compared with ==) as selected and
        /// tweens the content so that object comes to the top of the viewport; it expects that
        /// object to be among the currently displayed library entries.
        /// </summary>
        public void ScrollTowardsInteractableLibraryEntry(InteractableCreateDataEntry createDataEntry)
        {
            DraggableLibraryListEntry FindListEntry()
            {
                foreach (var entry in _libraryEntryObjects.Select(go => go.GetComponent<DraggableLibraryListEntry>()).ToArray())
                {
                    if (entry.EntryData == createDataEntry)
                        return entry;
                }
                
                return null;
            }
            
            var libraryListEntry = FindListEntry();
            libraryListEntry.Selected = true;
            // Forces a layout pass so the entry's localPosition reflects its current place in the
            // list before it is read.
            Canvas.ForceUpdateCanvases();
            
            var viewPosition = (Vector2)_scrollView.viewport.localPosition;
            var entryPosition = (Vector2)libraryListEntry.transform.localPosition;
            // Entries lie at negative y below the content's top, so negating viewport y plus entry
            // y gives a positive content offset; for example, with viewport y 0 and entry y -350
            // the content moves to y 350, putting the entry at the top.
            var newPosition = new Vector2(_scrollView.content.localPosition.x, -(viewPosition.y + entryPosition.y));

            LeanTween.moveLocal(_scrollView.content.gameObject, newPosition, _autoScrollTime);
        }
        
        /// <summary>
        /// Shows one group's entries and the navigation and options sections that the group level
        /// hides.
        /// </summary>
        private void InitializeInteractableLibraryEntries(InteractableGroup group)
        {
            ClearBrowser();

            _selectedInteractableGroupTitle.text = group.groupContent.name;
            LoadLibraryEntriesForGroup(group);
            
            ResetScrollPosition();
            
            _navigationSection.SetActive(true);
            _optionsSection.SetActive(true);

            _imageSearchToggle.interactable = group.groupContent.usesGroupImage;
        }
        
        #endregion
        
        #region Library Entry Loading

        /// <summary>
        /// Ids -2 and -3 select the built-in scenario tools and AI characters loaders; any other id
        /// loads the interactables assigned to that group.
        /// </summary>
        private void LoadLibraryEntriesForGroup(InteractableGroup group)
        {
            switch (group.id)
            {
                case -2:    InitializeLibraryEntriesForScenarioTools(); break;
                case -3:    InitializeLibraryEntriesForAICharacters(); break;
                default:    InitializeLibraryEntriesForInteractableGroup(group); break;
            }

            CreateLibraryObjectsFromDataEntries(createDataEntries);
        }

        /// <summary>
        /// The scenario tools group currently holds a single entry, the add relation link tool.
        /// </summary>
        private void InitializeLibraryEntriesForScenarioTools()
        {
            createDataEntries.Clear();
            
            var relationLinkEntry = _scenarioEditorUIManager.DataEntries.GetScenarioToolDataEntry(ScenarioTool.ADD_RELATION_LINK);
            createDataEntries.Add(relationLinkEntry);
        }

        /// <summary>
        /// One entry per enabled character type, in the order the types are enumerated, without
        /// sorting.
        /// </summary>
        private void InitializeLibraryEntriesForAICharacters()
        {
            createDataEntries.Clear();
            
            foreach (var enabledCharacterType in AICharacterCreateData.enabledCharacterTypes)
            {
                var aiCharacterEntry = _scenarioEditorUIManager.DataEntries.GetAICharacterDataEntry(enabledCharacterType);
                createDataEntries.Add(aiCharacterEntry);
            }
        }

        /// <summary>
        /// Looks each interactable of the group up in the scenario editor's data entries;
        /// identifiers with no entry are logged and skipped, so the list can be shorter than the
        /// group.
        /// </summary>
        private void InitializeLibraryEntriesForInteractableGroup(InteractableGroup group)
        {
            var interactableCreateDataEntries = GetInteractableCreateDataForGroup(group);
            createDataEntries.Clear();
            
            foreach (var createData in interactableCreateDataEntries)
            {
                var entryData = _scenarioEditorUIManager.DataEntries.GetDataEntry(createData.interactableIdentifier);
                
                if (entryData == null)
                    Debug.LogError("Failed to find interactable data for " + createData.interactableIdentifier);
                else
                    createDataEntries.Add(entryData);
            }
            
            // sort library entry objects by name
            if (createDataEntries.Count != 0)
                createDataEntries.Sort((a, b) => a.title.CompareTo(b.title));
        }
        
        #endregion

        #region Browser Object Pooling
        
        /// <summary>
        /// Returns pooled objects to their pools, which deactivates them and moves them to the end
        /// of the content, and destroys the filler tiles.
        /// </summary>
        private void ClearBrowser()
        {
            for (int i = 0; i < _interactableGroupEntryObjects.Count; i++)
                _interactableGroupEntryObjectPool.Release(_interactableGroupEntryObjects[i]);
            _interactableGroupEntryObjects.Clear();
            
            for (int i = 0; i < _libraryEntryObjects.Count; i++)
                _libraryEntryObjectPool.Release(_libraryEntryObjects[i]);
            _libraryEntryObjects.Clear();
            
            for (int i = _emptyListEntryObjects.Count - 1; i >= 0; i--)
                Destroy(_emptyListEntryObjects[i]);
            _emptyListEntryObjects.Clear();
        }

        #endregion

        #region Pool Object Initialization

        /// <summary>
        /// Fetches one pooled object per data entry, names it after the entry title and binds the
        /// data, then pads with filler tiles; for example, 4 entries with a full count of 11 add 7
        /// fillers, while 11 or more add none.
        /// </summary>
        private void CreateLibraryObjectsFromDataEntries(List<CreateDataEntry> createDataEntries)
        {
            // populate libraryEntryobjects based on data
            for (int i = 0; i < createDataEntries.Count; i++)
            {
                var createDataEntry = createDataEntries[i];
                
                var entryObject = _libraryEntryObjectPool.Get();
                entryObject.name = createDataEntry.title;

                var entry = entryObject.GetComponent<DraggableLibraryListEntry>();
                entry.SetTileData(createDataEntry);
                
                _libraryEntryObjects.Add(entryObject);
            }
            
            // fill entries with empty object
            for (int i = 0; i < _fullListCount - _libraryEntryObjects.Count; i++)
            {
                // Fillers are instantiated as the last children of the content, so they appear
                // after the active entries.
                var emptyObject = Instantiate(_emptyLibraryListEntryPrefab, _scrollView.content);
                
                _emptyListEntryObjects.Add(emptyObject);
            }
        }
        
        /// <summary>
        /// After a search, pads according to the number of hits; for example, 3 hits with a full
        /// count of 11 give 8 fillers.
        /// </summary>
        private void CreateLeftoverEmptyTilesFromSorting(List<CreateDataEntry> dataEntries)
        {
            // The padding of the previous view or search is replaced.
            _emptyListEntryObjects.ForEach(Destroy);
            _emptyListEntryObjects.Clear();
            // fill entries with empty object
            for (int i = 0; i < _fullListCount - dataEntries.Count; i++)
            {
                var emptyObject = Instantiate(_emptyLibraryListEntryPrefab, _scrollView.content);
                
                _emptyListEntryObjects.Add(emptyObject);
            }
        }

        /// <summary>
        /// Same pattern as library objects: pooled group objects bound to their entry data, then
        /// fillers up to the full count.
        /// </summary>
        private void CreateInteractableGroupObjects(List<InteractableGroupEntry> interactableGroupEntries)
        {
            for (int i = 0; i < interactableGroupEntries.Count; i++)
            {
                var groupEntry = interactableGroupEntries[i];

                var entryObject = _interactableGroupEntryObjectPool.Get();
                entryObject.name = groupEntry.name;

                var entry = entryObject.GetComponent<InteractableGroupListEntry>();
                entry.SetEntryData(groupEntry);
                
                _interactableGroupEntryObjects.Add(entryObject);
            }
            
            // fill entries with empty object
            for (int i = 0; i < _fullListCount - _interactableGroupEntryObjects.Count; i++)
            {
                var emptyObject = Instantiate(_emptyLibraryListEntryPrefab, _scrollView.content);
                
                _emptyListEntryObjects.Add(emptyObject);
            }
        }
        
        /// <summary>
        /// Group-level counterpart of the padding rebuild after a search.
        /// </summary>
        private void CreateLeftoverEmptyTilesFromSorting(List<InteractableGroupEntry> dataEntries)
        {
            _emptyListEntryObjects.ForEach(Destroy);
            _emptyListEntryObjects.Clear();
            // fill entries with empty object
            for (int i = 0; i < _fullListCount - dataEntries.Count; i++)
            {
                var emptyObject = Instantiate(_emptyLibraryListEntryPrefab, _scrollView.content);
                
                _emptyListEntryObjects.Add(emptyObject);
            }
        }

        #endregion
        
        #region Navigation Callbacks

        /// <summary>
        /// Throws if the id is not in `_displayedGroupEntries`, so it relies on the group list
        /// having been refreshed first. The selection is set before loading so later search and
        /// image toggles see it.
        /// </summary>
        public void NavigateToGroup(int groupId)
        {
            var groupEntry = _displayedGroupEntries.First(entry => entry.data.id == groupId);
            _selectedGroup = groupEntry.data;
            InitializeInteractableLibraryEntries(_selectedGroup.Value);
        }
        
        public void NavigateBack()
        {
            InitializeInteractableGroupEntries();
        }

        #endregion

        /// <summary>
        /// Setting isOn raises onValueChanged when the value changes, but the handler ignores
        /// false, so no image is loaded.
        /// </summary>
        public void ResetInterface()
        {
            _imageSearchToggle.isOn = false;
        }
        
        /// <summary>
        /// Loads the open group's image into the image search component when the toggle turns on.
        /// </summary>
        private void OnImageSearchToggled(bool selected)
        {
            if (!selected) // image should only be displayed if active
                return;

            // The null-forgiving access relies on the toggle only being interactable while a group
            // is open.
            var imageFileName = _selectedGroup!.Value.groupContent.imageFileName;
            var loadedTexture = EchoCreate.images.GetTexture(imageFileName, null);

            _imageSearch.LoadImage(loadedTexture);
        }
        
        #region Layout

        /// <summary>
        /// Splits the view height evenly into `_fullListCount` rows after removing the spacing
        /// between them; for example, a height of 800 with spacing 5 and 11 rows gives (800 - 50) /
        /// 11 ≈ 68.2. Only library entry objects and fillers are resized.
        /// </summary>
        private void CalculateScenarioTileSize()
        {
            var rect = _scrollView.GetComponent<RectTransform>().rect;
            var viewSize = rect.height;
            
            var spacing = _scrollView.content.GetComponent<VerticalLayoutGroup>().spacing * (_fullListCount - 1);
            
            _listEntryHeight = (viewSize - spacing) / _fullListCount;

            foreach (var entry in _libraryEntryObjects)
                entry.GetComponent<LibraryListEntry>().SetTileSize(_listEntryHeight);

            foreach (var emptyEntry in _emptyListEntryObjects)
                emptyEntry.GetComponent<EmptyLibraryListEntry>().SetTileSize(_listEntryHeight);
        }

        /// <summary>
        /// Unity calls this when this RectTransform's size changes, which keeps rows fitting the
        /// view.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            CalculateScenarioTileSize();
        }

        private void ResetScrollPosition()
        {
            // (0, 1) is the left and top end of the scroll range.
            _scrollView.normalizedPosition = new Vector2(0, 1);
            Canvas.ForceUpdateCanvases();
        }

        #endregion

        #region Data Entry Loading

        /// <summary>
        /// Gets the groups that have interactables for the selected scenario's model, sorts them by
        /// name, then inserts the two built-in groups at the front so they stay first regardless of
        /// sorting.
        /// </summary>
        private void RefreshDisplayedGroupEntries()
        {
            var scenarioData = EchoCreate.scenarios.SelectedScenario;
            var scenarioInteractables = _libraryUIManager.GetInteractableGroupEntriesForScenario(scenarioData);

            _displayedGroupEntries.Clear();
            _displayedGroupEntries.AddRange(scenarioInteractables);
            
            if (_displayedGroupEntries.Count != 0)
                _displayedGroupEntries.Sort((a, b) => a.name.CompareTo(b.name));

            var scenarioToolGroupEntry = CreateScenarioToolsGroupEntry();
            _displayedGroupEntries.Insert(0, scenarioToolGroupEntry);
            
            var aiCharactersGroupEntry = CreateAICharactersGroupEntry();
            _displayedGroupEntries.Insert(1, aiCharactersGroupEntry);
        }

        /// <summary>
        /// Collects the interactables whose model identifier is empty or equals the selected
        /// scenario's model and whose content belongs to the given group.
        /// </summary>
        private List<InteractableCreateData> GetInteractableCreateDataForGroup(InteractableGroup group)
        {
            var scenarioData = EchoCreate.scenarios.SelectedScenario;
            var loadedInteractables = EchoCreate.interactables.GetLoadedInteractables();
            var loadedCreationData = EchoCreate.interactables.GetLoadedCreationData();

            var interactables = new List<InteractableCreateData>();
            var tuples = InteractableUtility.ToModelIdentifierCreateData(loadedInteractables, loadedCreationData);

            for (int i = 0; i < tuples.Length; i++)
            {
                var tuple = tuples[i];
                // An empty identifier makes the interactable available for every model.
                if (string.IsNullOrEmpty(tuple.Item1) || tuple.Item1 == scenarioData.modelIdentifier)
                {
                    if (tuple.Item2.interactableContent.groupId == group.id)
                        interactables.Add(tuples[i].Item2);
                }
            }

            return interactables;
        }

        #endregion

        #region ObjectPool Callbacks

        /// <summary>
        /// Pool create callbacks parent new instances under the scroll content so the layout group
        /// positions them.
        /// </summary>
        private GameObject CreateNewLibraryEntryObject()
        {
            var instance = Instantiate(_libraryListEntryPrefab, _scrollView.content);
            return instance;
        }
        
        private GameObject CreateNewInteractableGroupEntryObject()
        {
            var instance = Instantiate(_interactableGroupListEntryPrefab, _scrollView.content);
            return instance;
        }

        /// <summary>
        /// Fetched group objects are moved to the end and activated, so successive gets line up in
        /// the order they are fetched.
        /// </summary>
        private void GetNewInteractableGroupEntryObject(GameObject instance)
        {
            instance.transform.SetAsLastSibling();
            instance.SetActive(true);
        }
        
        /// <summary>
        /// Deactivated objects are moved to the end so they do not sit among visible entries.
        /// </summary>
        private void ReleaseEntryObject(GameObject instance)
        {
            instance.SetActive(false);
            instance.transform.SetAsLastSibling();
        }

        #endregion

        #region Search Sorting

        /// <summary>
        /// Shows only the group objects in the search results and sets each one's sibling index to
        /// its rank; for example, results [B, A] put B at 0 and A at 1. Non-matching objects are
        /// deactivated but stay pooled.
        /// </summary>
        private void SortAndEnableItemsFromSearchQueryForInteractableGroups(string query)
        {
            var searchResults = FuzzySearch.Search(_interactableGroupEntryObjects, query, _maxSearchResults, 3, SearchType.AutoComplete);

            for (int i = 0; i < _interactableGroupEntryObjects.Count; i++)
            {
                var index = Array.IndexOf(searchResults, _interactableGroupEntryObjects[i]);
                var activeState = index != -1; // index being -1 means it was not included in the search results
                
                _interactableGroupEntryObjects[i].gameObject.SetActive(activeState);
                
                if (activeState)
                    _interactableGroupEntryObjects[i].transform.SetSiblingIndex(index);

            }

            // The hit count then decides how many fillers follow the matches.
            var includedEntries = searchResults
                .Where(go => go.activeSelf)
                .Select(go => go.GetComponent<InteractableGroupListEntry>().EntryData)
                .ToList();

            CreateLeftoverEmptyTilesFromSorting(includedEntries);
        }

        /// <summary>
        /// Library-level counterpart of the group search; objects stay in `_libraryEntryObjects`,
        /// so clearing the query can rebuild them.
        /// </summary>
        private void SortAndEnableItemsFromSearchQueryForLibraryEntries(string query)
        {
            var searchResults = FuzzySearch.Search(_libraryEntryObjects, query, _maxSearchResults, 3, SearchType.AutoComplete);

            for (int i = 0; i < _libraryEntryObjects.Count; i++)
            {
                var index = Array.IndexOf(searchResults, _libraryEntryObjects[i]);
                var activeStatus = index != -1; // index being -1 means it was not included in the search results
                
                _libraryEntryObjects[i].gameObject.SetActive(activeStatus);
                
                if (activeStatus)                                           // if active
                    _libraryEntryObjects[i].transform.SetSiblingIndex(index);  // set the index of the object to the index found in the result array, so they are positioned in the scrollbar according to search results
            }
            
            var includedEntries = searchResults
                .Where(go => go.activeSelf)
                .Select(go => go.GetComponent<DraggableLibraryListEntry>().EntryData)
                .ToList();
            
            CreateLeftoverEmptyTilesFromSorting(includedEntries);
        }

        #endregion

        #region Scenario Tools Group Entry
        /// <summary>
        /// The built-in groups use isFolder false, unlike the loaded groups, which the UI manager
        /// marks as folders.
        /// </summary>
        private static InteractableGroupEntry CreateScenarioToolsGroupEntry()
        {
            var scenarioToolsGroup = InteractableGroup.ScenarioToolsGroup;
            
            return new InteractableGroupEntry
            {
                name = scenarioToolsGroup.groupContent.name,
                isFolder = false,
                data = scenarioToolsGroup
            };
        }
        
        private static InteractableGroupEntry CreateAICharactersGroupEntry()
        {
            var aiCharactersGroup = InteractableGroup.AICharactersGroup;
            
            return new InteractableGroupEntry
            {
                name = aiCharactersGroup.groupContent.name,
                isFolder = false,
                data = aiCharactersGroup
            };
        }

        #endregion
    }
}
