/*
 * Mirrors the given library entry's title and thumbnail and keeps the entry for later lookup;
 * selection exists only as the highlight object's active state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// A library row of a creatable thing: its title and thumbnail.
    /// </summary>
    public class DraggableLibraryListEntry : LibraryListEntry
    {
        [SerializeField] private TMP_Text _title;
        [SerializeField] private RawImage _thumbnail;
        [SerializeField] private GameObject _selectedHighlight;

        public CreateDataEntry EntryData { get; private set; }

        public bool Selected
        {
            set => _selectedHighlight.SetActive(value);
        }

        public void SetTileData(CreateDataEntry entry)
        {
            EntryData = entry;
            _title.text = entry.title;
            _thumbnail.texture = entry.thumbnail;
            // A row given new data starts unhighlighted.
            Selected = false;
        }
    }
}
