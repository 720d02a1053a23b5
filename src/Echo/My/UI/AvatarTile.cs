/*
 * A toggle-backed tile that holds an avatar id and character type. It forwards itself to the
 * nearest AvatarModelSelectionUIManager among its parents.
 */
using Echo.AI;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.My.UI
{
    public class AvatarTile : MonoBehaviour
    {
        [Header("Tile Components")]
        [SerializeField] private Image _avatarThumbnail;
        [SerializeField] private Toggle _toggle;

        [Header("Settings")]
        [SerializeField] private int _avatarId;
        [SerializeField] private AICharacterType _avatarType;
        private AvatarModelSelectionUIManager _avatarSelectionUIManager;

        public int Id => _avatarId;

        public AICharacterType AvatarType => _avatarType;

        private void OnEnable()
        {
            _avatarSelectionUIManager = GetComponentInParent<AvatarModelSelectionUIManager>();
        }

        private void OnDisable()
        {
            // Switching the toggle off without notification means a revisit starts with no tile on
            // and fires no callback, so the manager's Select call can turn it on again.
            _toggle.SetIsOnWithoutNotify(false);
        }

        public void SelectAvatarInPreview()
        {
            _avatarSelectionUIManager.UpdateAvatarPreview(this);
        }

        /// <summary>
        /// Returns true only when this call switched the toggle on.
        /// </summary>
        public bool Select()
        {
            if (_toggle.isOn)
            {
                return false;
            }

            _toggle.isOn = true;
            return true;
        }
    }
}
