using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// A row of the library list, sized to fit a full list in the view.
    /// </summary>
    public class LibraryListEntry : MonoBehaviour
    {
        public void SetTileSize(float height)
        {
            GetComponent<LayoutElement>().preferredHeight = height;
        }
    }
}
