/*
 * Runs the avatar-picking page of the scenario wizard. On each enable it shows the avatar in the
 * shared preview, resets the preview and shows the default environment. One frame later it allows
 * selection and preselects a tile according to the wizard's mode for this page. Tiles gathered in
 * Awake call back into UpdateAvatarPreview, which moves the preview to the tile's id and writes
 * its character type to the wizard. CREATE picks the first tile, and EDIT picks the tile whose
 * type matches the wizard's character content.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Echo.Scenario;
using System.Linq;

namespace Echo.My.UI
{
    public class AvatarModelSelectionUIManager : MonoBehaviour
    {
        [Header("Manager Components")]
        [SerializeField] private MyEchoScenarioWizard _wizard;
        [SerializeField] private AvatarPreview _avatarPreview;
        [SerializeField] private EnvironmentPreview _environmentPreview;

        [Header("UI Components")]
        [SerializeField] private ScrollRect _avatarScrollView;
        private readonly List<AvatarTile> _tiles = new();
        private bool _canSelectAvatar = false;

        private void Awake()
        {
            // Only direct children of the scroll content that carry an AvatarTile are kept, in
            // sibling order, so _tiles[0] is the topmost tile. Tiles added after Awake are never
            // collected.
            for (int i = 0; i < _avatarScrollView.content.childCount; i++)
            {
                AvatarTile tile = _avatarScrollView.content.GetChild(i).GetComponent<AvatarTile>();
                if (tile != null)
                {
                    _tiles.Add(tile);
                }
            }
        }

        private void OnEnable()
        {
            _avatarPreview.EnableAvatar();
            _avatarPreview.SetCameraFovMode(global::AvatarPreview.CameraFovModes.avatar);
            _avatarPreview.ResetAvatarPreview();
            _environmentPreview.ShowDefaultEnvironment();
            // The flag is cleared on every visit and only set again by the routine below, so
            // toggle callbacks raised while the page activates are dropped.
            _canSelectAvatar = false;
            StartCoroutine(InitializeFromWizardModeRoutine());
        }

        /// <summary>
        /// Calls are ignored until the initialization routine of this visit has run, so toggle
        /// callbacks fired during setup do not overwrite the wizard's character type.
        /// </summary>
        public void UpdateAvatarPreview(AvatarTile tile)
        {
            if (!_canSelectAvatar)
            {
                return;
            }
            _avatarPreview.SelectAvatar(tile.Id);
            _wizard.UpdateCharacterType(tile.AvatarType);
        }

        private IEnumerator InitializeFromWizardModeRoutine()
        {
            yield return null;
            _canSelectAvatar = true;

            ScenarioWizardMode mode = _wizard.GetWizardModeForPage(gameObject);
            switch (mode)
            {
                case ScenarioWizardMode.CREATE:
                    // With no AvatarTile under the content, this index throws.
                    AvatarTile tile = _tiles[0];
                    // Select returns false when the toggle was already on, and setting isOn to its
                    // current value raises no change event, so the preview and wizard are updated
                    // directly.
                    if (!tile.Select())
                    {
                        UpdateAvatarPreview(tile);
                    }
                    break;
                case ScenarioWizardMode.EDIT:
                    AICharacterContent content = _wizard.CharacterContent;
                    AvatarTile found = _tiles.FirstOrDefault(t => t.AvatarType == content.type);
                    if (found == null)
                    {
                        Debug.LogError($"No avatar tile found for character type {content.type}");
                        yield break;
                    }
                    // In edit mode the preview update runs even when Select finds the toggle
                    // already on, because SelectAvatarInPreview is called unconditionally.
                    found.Select();
                    found.SelectAvatarInPreview();
                    break;
            }
        }
    }
}
