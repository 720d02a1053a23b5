// Stand-in for UnityEngine.TouchScreenKeyboard: the platform's on-screen keyboard, opened with a text and closed by setting active.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default }

    public class TouchScreenKeyboard
    {
        /// <summary>The keyboard opened last (the one the platform shows).</summary>
        public static TouchScreenKeyboard Current { get; private set; }

        public string text { get; set; }

        public bool active { get; set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
        {
            Current = new TouchScreenKeyboard { text = text, active = true };
            return Current;
        }
    }
}
