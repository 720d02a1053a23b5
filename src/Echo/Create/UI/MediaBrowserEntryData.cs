/*
 * Serializable record of a media browser entry's title, type and texture.
 */
using UnityEngine;

namespace Echo.Create.UI
{
    [System.Serializable]
    public class MediaBrowserEntryData
    {
        public string title;
        public string type;
        public Texture2D texture;
    }
}
