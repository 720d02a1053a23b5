using Echo.Scenario;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// The wizard that adds a scenario; when it opens it shows a tile per loaded model to choose
    /// the new scenario's model from.
    /// </summary>
    public class AddScenarioWizard : MonoBehaviour
    {
        [SerializeField] private GameObject _modelTilePrefab;
        [SerializeField] private Transform _modelTileParent;
        [SerializeField] private ToggleGroup _modelToggleGroup;

        /// <summary>
        /// The model of the scenario being added; null until one is chosen.
        /// </summary>
        public string ScenarioModelIdentifier { get; private set; }

        private void OnEnable()
        {
            foreach (Transform tile in _modelTileParent)
            {
                Destroy(tile.gameObject);
            }

            foreach (ModelData model in EchoCreate.models.loadedModels)
            {
                var tile = Instantiate(_modelTilePrefab, _modelTileParent).GetComponent<CreateModelTile>();
                tile.modelToggle.group = _modelToggleGroup;
                tile.SetTileData(new ModelEntry { data = model, thumbnail = EchoCreate.images.GetTexture(model.modelContent.imageFileName) });
            }
        }

        public void UpdateScenarioModel(string modelIdentifier)
        {
            ScenarioModelIdentifier = modelIdentifier;
        }
    }
}
