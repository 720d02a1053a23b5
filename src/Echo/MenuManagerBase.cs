using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Base of each app's menu manager; its popup is the one the menu's screens use.
    /// </summary>
    public class MenuManagerBase : MonoBehaviour
    {
        public Popup defaultPopup;
    }
}
