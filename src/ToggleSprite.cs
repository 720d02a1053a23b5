/*
 * Swaps the sprite on a Toggle's target graphic between on and off versions, according to the
 * state passed in.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSprite : MonoBehaviour
{
    [SerializeField] private Sprite _onSprite;
    [SerializeField] private Sprite _offSprite;

    private Image _targetImage;

    private void Start()
    {
        // The cast requires the Toggle's target graphic to be an Image.
        _targetImage = (Image)GetComponent<Toggle>().targetGraphic;
    }

    public void SetSprite(bool isOn)
    {
        _targetImage.sprite = isOn ? _onSprite : _offSprite;
    }
}
