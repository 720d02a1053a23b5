using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Shows a group's picture beside the library, to find its entries by sight.
    /// </summary>
    public class ImageSearch : MonoBehaviour
    {
        [SerializeField] private RawImage _image;

        public void LoadImage(Texture2D texture)
        {
            _image.texture = texture;
            _image.gameObject.SetActive(texture != null);
        }
    }
}
