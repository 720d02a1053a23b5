using UnityEngine;

namespace Echo.Shared
{
    /// <summary>
    /// Locks the mouse cursor for looking around, or frees it for the interface.
    /// </summary>
    public static class CursorUtility
    {
        /// <summary>
        /// Hides the cursor and keeps it in the centre of the window.
        /// </summary>
        public static void LockCursor()
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        public static void UnlockCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
