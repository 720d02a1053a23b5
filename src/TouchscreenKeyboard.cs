/*
 * Opens the platform's on-screen keyboard prefilled with the given text and hides it again on
 * request.
 */
using UnityEngine;

public class TouchscreenKeyboard : MonoBehaviour
{
    private UnityEngine.TouchScreenKeyboard keyboard;

    public void OpenKeyboard(string text)
    {
        keyboard = UnityEngine.TouchScreenKeyboard.Open(text, UnityEngine.TouchScreenKeyboardType.Default);
    }

    public void CloseKeyboard()
    {
        // Does nothing if OpenKeyboard has not been called yet.
        keyboard?.active = false;
    }
}
