/*
 * Runs the environment-picking page of the scenario wizard. Awake builds the tile list once from
 * the loaded models. Each enable hides the avatar, switches the camera to environment framing and
 * restores the previewed environment, then one frame later preselects a tile according to the
 * wizard mode. Choosing a tile updates the preview, the wizard's model identifier and the title
 * and description, and remembers the tile. Version dropdown changes then choose between a base
 * model's identifier and its first variant's identifier, and show the matching summary object.
 */
using System.Collections;
using System.Collections.Generic;
using Echo.Scenario;
using Echo.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.My.UI
{
    public class EnvironmentSelectionUIManager : MonoBehaviour
    {
        [Header("Manager Components")]
        [SerializeField] private MyEchoScenarioWizard _wizard;

        [SerializeField] private AvatarPreview _avatarPreview;
        [SerializeField] private EnvironmentPreview _environmentPreview;

        [SerializeField] private EnvironmentList _environmentList;

        [Header("Environment Information")]
        [SerializeField] private TMP_Text _environmentTitle;
        [SerializeField] private TMP_Text _environmentDescription;

        [Header("Summary Options")]
        [SerializeField] private GameObject[] _environmentVersionSummaryObjects;

        [Header("Environment Version")]
        [SerializeField] private TMP_Dropdown _versionDropdown;

        private bool _canSelectEnvironment = false;
        /// <summary>
        /// Set by SelectEnvironment and cleared in OnDisable. While it is empty, a dropdown change
        /// leaves the wizard's model identifier alone.
        /// </summary>
        private Optional<EnvironmentTile> _selectedTile;


        private void Awake()
        {
            // The list is built only here, so models loaded after this page's Awake do not appear.
            LoadEnvironmentData();
        }

        private void OnEnable()
        {
            _avatarPreview.DisableAvatar();
            _avatarPreview.SetCameraFovMode(global::AvatarPreview.CameraFovModes.environment);
            _avatarPreview.ResetAvatarPreview();
            _environmentPreview.RestoreSelectedEnvironment();
            _canSelectEnvironment = false;
            StartCoroutine(InitializeFromWizardModeRoutine());
        }

        private void OnDisable()
        {
            // Dropping the tile keeps a dropdown change on the next visit from acting on the
            // previous visit's selection.
            _selectedTile = Optional<EnvironmentTile>.None();
        }

        public void SelectEnvironment(EnvironmentTile tile)
        {
            // Calls are ignored until the initialization routine of this visit has run, so
            // setup-time toggle callbacks are not applied.
            if (!_canSelectEnvironment)
            {
                return;
            }

            _selectedTile = tile;
            ModelData data = tile.Data;

            _environmentPreview.SelectEnvironment(data.modelIdentifier);
            // The avatar preview is reset after the environment switch, so the camera is placed
            // for the new environment.
            _avatarPreview.ResetAvatarPreview();

            _wizard.UpdateModelIdentifier(data.modelIdentifier);

            SetEnvironmentTitle(data.modelContent.title);
            SetEnvironmentDescription(data.modelContent.description);
        }

        private void LoadEnvironmentData()
        {
            ModelData[] data = MyEcho.models.loadedModels;
            _environmentList.LoadTilesFromData(data);
        }

        private IEnumerator InitializeFromWizardModeRoutine()
        {
            yield return null;
            _canSelectEnvironment = true;

            ScenarioWizardMode mode = _wizard.GetWizardModeForPage(gameObject);
            switch (mode)
            {
                case ScenarioWizardMode.CREATE:
                    EnvironmentTile tile = _environmentList.GetDefaultTile();
                    if (!tile.Select())
                    {
                        SelectEnvironment(tile);
                    }

                    // CREATE sets the dropdown from the tile's own data without looking for a base
                    // model, unlike the EDIT branch.
                    SetDefaultVersionDropdownState(tile.Data);
                    break;
                case ScenarioWizardMode.EDIT:

                    // The wizard's stored identifier must equal some tile's identifier exactly, or
                    // the page logs an error and stops without selecting.
                    string modelIdentifier = _wizard.ScenarioData.modelIdentifier;
                    EnvironmentTile foundTile = _environmentList.GetTileForModel(modelIdentifier);
                    if (foundTile == null)
                    {
                        Debug.LogError("No environment tile found for model with id " + modelIdentifier);
                        yield break;
                    }
                    if (!foundTile.Select())
                    {
                        SelectEnvironment(foundTile);
                    }
                    SetVersionDropdownState(foundTile.Data);
                    break;
            }
        }

        public void OnEnvironmentVersionChanged(int newIndex)
        {
            SetEnvironmentVersionSummaryFromDropdownIndex(newIndex);
            SetModelIdentifierFromDropdownIndex(newIndex);
        }

        private void SetEnvironmentVersionSummaryFromDropdownIndex(int index)
        {
            // Exactly one summary object is active, the one at index. An index outside the array
            // deactivates them all.
            for (int i = 0; i < _environmentVersionSummaryObjects.Length; i++)
            {
                _environmentVersionSummaryObjects[i].SetActive(i == index);
            }
        }

        private void SetEnvironmentDescription(string description)
        {
            _environmentDescription.text = description ?? string.Empty;
        }

        private void SetEnvironmentTitle(string title)
        {
            _environmentTitle.text = title;
        }

        private void SetModelIdentifierFromDropdownIndex(int index)
        {
            if (!_selectedTile.HasValue)
            {
                return;
            }

            ModelData data = _selectedTile.Value.Data;
            // The versions of a 2D variant are those of its base model. Index 0 selects the first
            // variant's identifier, and any other index (or a model without variants) the model.
            if (ModelUtility.TryFindBaseModelOfVariant(MyEcho.models.loadedModels, data, out ModelData baseModel))
            {
                data = baseModel;
            }
            string identifier = index switch
            {
                0 when data.HasVariants() => data.modelContent.variants[0].modelIdentifier,
                _ => data.modelIdentifier,
            };
            _wizard.UpdateModelIdentifier(identifier);
        }

        /// <summary>
        /// Value and interactivity both come from the given model. For a 2D model the dropdown
        /// reads index 0 and is locked.
        /// </summary>
        private void SetDefaultVersionDropdownState(ModelData data)
        {
            int dropdownValue = ResolveVersionIndex(data);
            bool dropdownInteractable = ResolveVersionDropdownInteractability(data);

            _versionDropdown.value = dropdownValue;
            _versionDropdown.interactable = dropdownInteractable;
        }

        private void SetVersionDropdownState(ModelData data)
        {
            int dropdownValue;
            bool dropdownInteractable;
            // For a variant, the index comes from the variant itself and interactivity from its
            // base. A 2D variant of a 3D base that has variants therefore shows index 0 and stays
            // interactive.
            if (ModelUtility.TryFindBaseModelOfVariant(MyEcho.models.loadedModels, data, out ModelData baseModel))
            {
                dropdownValue = ResolveVersionIndex(data);
                dropdownInteractable = ResolveVersionDropdownInteractability(baseModel);
            }
            else
            {
                dropdownValue = ResolveVersionIndex(data);
                dropdownInteractable = ResolveVersionDropdownInteractability(data);
            }

            _versionDropdown.value = dropdownValue;
            _versionDropdown.interactable = dropdownInteractable;
        }

        /// <summary>
        /// Only a non-2D model that has variants lets the user change the version.
        /// </summary>
        private bool ResolveVersionDropdownInteractability(ModelData model)
        {
            if (model.Is2D())
            {
                return false;
            }

            if (!model.HasVariants())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 2D models map to index 0 and every other model to index 1. In
        /// SetModelIdentifierFromDropdownIndex, index 0 picks the first variant and 1 picks the
        /// model itself.
        /// </summary>
        private int ResolveVersionIndex(ModelData model)
        {
            if (model.Is2D())
            {
                return 0;
            }

            return 1;
        }
    }
}
