// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's event system and the selected UI object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        protected override void OnEnable() => current = this;

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
