using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// A folder row of the library; pressing it opens the group in the browser it is in.
    /// </summary>
    public class InteractableGroupListEntry : MonoBehaviour
    {
        [SerializeField] private TMP_Text _title;
        [SerializeField] private Button _button;

        public InteractableGroupEntry EntryData { get; private set; }

        private void Awake()
        {
            _button.onClick.AddListener(() => GetComponentInParent<CreateLibraryBrowser>().NavigateToGroup(EntryData.data.id));
        }

        public void SetEntryData(InteractableGroupEntry entry)
        {
            EntryData = entry;
            _title.text = entry.name;
        }
    }
}
