// Stand-in for Unity Localization's LocalizeStringEvent component: it keeps the string it shows.
namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference { get; set; }
    }
}
