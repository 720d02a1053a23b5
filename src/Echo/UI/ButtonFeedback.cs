using UnityEngine;
using UnityEngine.UI;

namespace Echo.UI
{
    /// <summary>
    /// Shows that a button's work is under way: the busy indicator appears and the button cannot
    /// be pressed again until it is done.
    /// </summary>
    public class ButtonFeedback : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private GameObject _busyIndicator;

        public void Enable(bool busy)
        {
            _busyIndicator.SetActive(busy);
            _button.interactable = !busy;
        }
    }
}
