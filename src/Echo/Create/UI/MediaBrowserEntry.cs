/*
 * Finds the media browser manager above it once, in Awake, and routes the toggle's on and off
 * states to select and deselect calls, and the delete button to a delete call that receives the
 * row itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// A row of the media browser: choosing it previews the file, its delete button asks to delete it.
    /// </summary>
    public class MediaBrowserEntry : MonoBehaviour
    {
        public Toggle toggle;
        [SerializeField] private TMP_Text _title;
        [SerializeField] private TMP_Text _type;
        [SerializeField] private Button _deleteButton;

        public MediaBrowserEntryData MediaBrowserEntryData { get; private set; }

        private void Awake()
        {
            var manager = GetComponentInParent<CreateMediaBrowserUIManager>();
            toggle.onValueChanged.AddListener(selected =>
            {
                // The entry data is read when the toggle fires, not when the listener is added, so
                // SetEntryData may run after Awake.
                if (selected) manager.SelectMediaFile(MediaBrowserEntryData);
                else manager.DeselectMediaFile();
            });
            _deleteButton.onClick.AddListener(() => manager.DeleteMediaFile(this));
        }

        public void SetEntryData(MediaBrowserEntryData data)
        {
            MediaBrowserEntryData = data;
            _title.text = data.title;
            _type.text = data.type;
        }
    }
}
