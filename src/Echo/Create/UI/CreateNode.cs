using UnityEngine;
using UnityEngine.Localization;

namespace Echo.Create.UI
{
    /// <summary>
    /// A node of the scenario graph: an interactable, AI character or relation link placed in the
    /// scenario. The texts of its removal popup are set on the prefab.
    /// </summary>
    public class CreateNode : CreateNodeBase
    {
        [SerializeField] private LocalizedString _removalPopupTitle;
        [SerializeField] private LocalizedString _removalPopupText;

        protected override LocalizedString RemovalPopupTitle => _removalPopupTitle;
        protected override LocalizedString RemovalPopupText => _removalPopupText;
    }
}
