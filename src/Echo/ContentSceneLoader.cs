using Echo.Networking;
using System.Collections;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Waits for the multiplayer layer to signal a scenario load, fades the screen, then loads and
    /// reports the combined progress. The Explore state moves from loading to finished loading as
    /// the scenes load.
    /// </summary>
    public class ContentSceneLoader : MonoBehaviour
    {
        private ScenarioSceneLoadOperation _sceneLoadOperation;
        private const float LOAD_SCENE_DELAY = 0.5f;

        public float loadingProgress { get; private set; }
        public string loadingProgressSize { get; private set; } = "";

        private void Start()
        {
            // Subscribing before PrepareScenarioForOrganization makes sure a load-start signal
            // raised during preparation is not missed.
            EchoExplore.multiplayer.ScenarioStateChangeRequested += OnScenarioStateChangeRequested;

            Debug.Log("[ContentSceneLoader] Preparing scenario for organization.");
            EchoExplore.PrepareScenarioForOrganization();
        }

        private void OnDestroy()
        {
            EchoExplore.multiplayer.ScenarioStateChangeRequested -= OnScenarioStateChangeRequested;
        }

        private void OnScenarioStateChangeRequested(ScenarioStateChangeRequest stateChange)
        {
            if (stateChange == ScenarioStateChangeRequest.SCENARIO_LOAD_STARTED)
            {
                OnScenarioLoadStarted();
            }
        }

        private void OnScenarioLoadStarted()
        {
            EchoExplore.state.ChangeState(ExploreState.LOADING_SCENARIO);
            // The scene load begins only in the fade callback, once the screen has faded.
            EchoExplore.screen.Fade.FadeScreen(false, false, LoadScenarioScene);
        }

        private void LoadScenarioScene()
        {
            StartCoroutine(LoadScenarioSceneRoutine());
        }

        private IEnumerator PreScenarioLoadRoutine()
        {
            yield return new WaitForSeconds(LOAD_SCENE_DELAY);
        }

        private IEnumerator LoadScenarioSceneRoutine()
        {
            yield return PreScenarioLoadRoutine();

            ScenarioLoadInfo loadInfo = EchoExplore.multiplayer.SharedScenarioLoadInfo;
            _sceneLoadOperation = EchoExplore.LoadScenarioForOrganization(loadInfo);
            while (_sceneLoadOperation.IsDone is false)
            {
                // Progress is the mean of both scenes' percentages; for example 0.6 and 0.2 give
                // 0.4, shown as "40%".
                loadingProgress = (_sceneLoadOperation.ModelSceneLoadPercentage + _sceneLoadOperation.InteractableSceneLoadPercentage) * 0.5f;
                loadingProgressSize = ((loadingProgress * 100f).ToString("0")) + "%";
                yield return null;
            }

            EchoExplore.state.ChangeState(ExploreState.LOADED_SCENARIO);
            // In a team session the scene's synchronizer follows the guide from now on, and fades
            // the screen in once the guide's values have settled.
            if (EchoExplore.SessionType == ExploreSessionType.TEAM)
            {
                Echo.Shared.TaggedGameObjects.Provider.GetComponent<ExploreScenarioSynchronizer>(true)?.Initialize();
            }
            else
            {
                EchoExplore.screen.Fade.FadeScreen(true);
            }
            EchoExplore.state.ChangeState(ExploreState.FINISHED_LOADING_SCENARIO);
        }
    }
}
