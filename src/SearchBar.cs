using UnityEngine;
using TMPro;

/// <summary>
/// Requires a TMP_InputField on the same GameObject.
/// </summary>
public class SearchBar : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private GameObject _clearButton;
    
    private TMP_InputField _inputField;

    
    private void Awake()
    {
        _inputField = GetComponent<TMP_InputField>();
    }


    /// <summary>
    /// Makes sure the clear button is shown or hidden based on the text length
    /// </summary>
    /// <param name="text">Text string to use for evaluation</param>
    public void ValidateSearchText(string text)
    {
        // Meant to be wired to the input field's value-changed event. Null or empty text hides the
        // clear button.
        if (text == null || text.Length <= 0)
            ToggleClearButton(false);
        else
            ToggleClearButton(true);
    }

    /// <summary>
    /// Clears out the searchbar text field
    /// </summary>
    public void ClearSearchbar()
    {
        // Setting text through the property raises the field's change event, which can hide the
        // clear button through ValidateSearchText.
        _inputField.text = "";
    }

    /// <summary>
    /// Toggles the clear button in the searchbar
    /// </summary>
    /// <param name="enable">Enable or disable</param>
    private void ToggleClearButton(bool enable)
    {
        _clearButton.gameObject.SetActive(enable);
    }
}
