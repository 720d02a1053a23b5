using System;

namespace Echo
{
    /// <summary>
    /// The Explore app's main menu, opened over the scenario. Its confirm button resumes play.
    /// </summary>
    public class ExploreMainMenuPopup : Popup
    {
        public event Action Resumed;

        public bool IsOpened => gameObject.activeSelf;

        public void Open()
        {
            onButtonConfirm = () => Resumed?.Invoke();
            onButtonCancel = null;
            gameObject.SetActive(true);
        }
    }
}
