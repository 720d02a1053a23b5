using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// A blank row that pads the media browser, keeping the rows' alternating colours.
    /// </summary>
    public class EmptyMediaBrowserEntry : MonoBehaviour
    {
        [SerializeField] private Image _background;
        [SerializeField] private Color _evenColor;
        [SerializeField] private Color _oddColor;

        /// <summary>
        /// The row's place in the list is the number of media rows plus its offset among the blank rows.
        /// </summary>
        public void SetStyleFromListIndex(int entryCount, int offset)
        {
            _background.color = (entryCount + offset) % 2 == 0 ? _evenColor : _oddColor;
        }
    }
}
