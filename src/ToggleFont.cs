using TMPro;
using UnityEngine;

public class ToggleFont : MonoBehaviour
{
    [SerializeField] TMP_FontAsset defaultFont;
    [SerializeField] TMP_FontAsset selectedFont;

    private TMP_Text text;

    void Start()
    {
        // Fetched in Start, so Toggle must not be called before this object has started.
        text = GetComponent<TMP_Text>();
    }

    /// <summary>
    /// Sets the font based on the toggle state.
    /// </summary>
    public void Toggle(bool selected)
    {
        text.font = selected ? selectedFont : defaultFont;
    }
}
