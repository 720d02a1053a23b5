/*
 * Starts loading two addressable scenes for a model as soon as it is built, each added beside the
 * scenes already open rather than replacing them. The caller then polls it: the two percentages
 * for progress, IsDone until both loads finish, then Succeeded, which holds only when both
 * succeeded.
 */
using Echo.Scenario;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Echo
{
    /// <summary>
    /// Loads a scenario's scenes from the downloaded content: the model's scene and the scene of
    /// its interactables, side by side.
    /// </summary>
    public class ScenarioSceneLoadOperation
    {
        private const string INTERACTABLE_SCENE_SUFFIX = "_interactables";

        private readonly AsyncOperationHandle<SceneInstance> _modelScene;
        private readonly AsyncOperationHandle<SceneInstance> _interactableScene;

        public ScenarioSceneLoadOperation(ModelData model)
        {
            _modelScene = Addressables.LoadSceneAsync(model.modelIdentifier, LoadSceneMode.Additive);
            // The interactables' scene is found by the model identifier plus the suffix; a model
            // "abc" loads "abc" and "abc_interactables".
            _interactableScene = Addressables.LoadSceneAsync(model.modelIdentifier + INTERACTABLE_SCENE_SUFFIX, LoadSceneMode.Additive);
        }

        public bool IsDone => _modelScene.IsDone && _interactableScene.IsDone;

        public bool Succeeded => _modelScene.Status == AsyncOperationStatus.Succeeded && _interactableScene.Status == AsyncOperationStatus.Succeeded;

        public float ModelSceneLoadPercentage => Addressables.GetPercentComplete(_modelScene);

        public float InteractableSceneLoadPercentage => Addressables.GetPercentComplete(_interactableScene);
    }
}
