/*
 * Switches between windowed mode and fullscreen at the display's native resolution. It remembers
 * the last windowed size to restore it and shows only the button for the mode not in use.
 */
using UnityEngine;
using Echo;

public class Fullscreen : MonoBehaviour
{
    [SerializeField] private GameObject _fullscreenButton;
    [SerializeField] private GameObject _windowedButton;

    private int _windowedWidth = 1280;
    private int _windowedHeight = 720;

    private void Start()
    {
        _windowedWidth = Screen.width;
        _windowedHeight = Screen.height;
    }

    public void ToggleFullscreen(bool enable)
    {
        // Enter fullscreen
        if (enable == true)
        {
            // The size is taken just before entering fullscreen so leaving restores it; the values
            // from Start cover a call that leaves fullscreen first.
            _windowedWidth = Screen.width;
            _windowedHeight = Screen.height;
            Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, true);
        }
        else
        {
            Screen.SetResolution(_windowedWidth, _windowedHeight, false);
        }

        // Toggle buttons
        _fullscreenButton.SetActive(enable != true);
        _windowedButton.SetActive(enable == true);
    }
}
