// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's event system and the selected UI object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>A change of selection tells the object losing it (OnDeselect), as a click elsewhere does.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            GameObject previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (previous == null || previous == selected) return;
            foreach (IDeselectHandler handler in previous.GetComponents<IDeselectHandler>()) handler.OnDeselect(new BaseEventData());
        }

        protected override void OnEnable() => current = this;

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
