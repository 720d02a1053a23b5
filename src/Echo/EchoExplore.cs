using System;
using Echo.AI;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Echo
{
    /// <summary>
    /// The Explore app's systems and state, for the scripts of that app.
    /// </summary>
    public static class EchoExplore
    {
        public static AuthenticationSystem authentication => EchoApp.GetSharedSystem<AuthenticationSystem>();
        public static ExploreMultiplayerSystem multiplayer => EchoApp.GetSharedSystem<ExploreMultiplayerSystem>();
        public static ScreenSystem screen => EchoApp.GetSharedSystem<ScreenSystem>();
        public static ScenarioSystem scenario => EchoApp.GetSharedSystem<ScenarioSystem>();
        public static ModelSystem models => EchoApp.GetSharedSystem<ModelSystem>();
        public static AddressableContentSystem addressables => EchoApp.GetSharedSystem<AddressableContentSystem>();
        public static AISystem ai => EchoApp.GetSharedSystem<AISystem>();
        public static AIChatSystem aiChat => EchoApp.GetSharedSystem<AIChatSystem>();
        public static ExploreStateSystem state => EchoApp.GetSharedSystem<ExploreStateSystem>();
        public static ScenarioPlayingSystem scenarioPlaying => EchoApp.GetSharedSystem<ScenarioPlayingSystem>();

        public static UserInOrganization CurrentUser => authentication.currentUser;

        public static bool IsExploreApplication => EchoApp.GetAppType() == EchoAppType.EXPLORE;

        public static ExploreState CurrentState => state.CurrentState;

        public static ExploreSessionType SessionType => state.SessionType;

        /// <summary>
        /// The handlers are kept by the running app's state system, so they end with it.
        /// </summary>
        public static event Action<ExploreState> ExploreStateChanged
        {
            add => state.StateChanged += value;
            remove
            {
                ExploreStateSystem running = EchoApp.GetSharedSystem<ExploreStateSystem>(false);
                if (running != null)
                {
                    running.StateChanged -= value;
                }
            }
        }

        /// <summary>
        /// Desktop or VR, as the build is set up.
        /// </summary>
        public static ExploreMode CurrentExploreMode { get; set; }

        public static ExploreUserType UserType
        {
            get
            {
                if (authentication.IsLoggedIn)
                {
                    return ExploreUserType.REGISTERED;
                }
                return multiplayer.SharedAddressableInfo.catalogStorageName != null ? ExploreUserType.GUEST : ExploreUserType.NONE;
            }
        }

        /// <summary>
        /// Moves the object into the app's scene, so it stays as long as the app does.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject gameObject)
        {
            SceneManager.MoveGameObjectToScene(gameObject, state.gameObject.scene);
        }

        /// <summary>
        /// Starts loading the scenario the player selected, or in a team session the one the guide
        /// shares with the room.
        /// </summary>
        public static void PrepareScenarioForOrganization()
        {
            if (SessionType == ExploreSessionType.TEAM)
            {
                multiplayer.RequestScenarioLoad(ExploreMultiplayerSystem.GetRoomScenarioLoadInfo());
                return;
            }

            ScenarioData selected = scenario.SelectedScenario;
            multiplayer.RequestScenarioLoad(new ScenarioLoadInfo
            {
                scenarioIdentifier = selected.scenarioIdentifier,
                scenarioTitle = selected.scenarioContent.meta.title,
                scenarioIntroText = selected.scenarioContent.meta.description,
                interactionType = selected.scenarioContent.meta.interactionType,
                model = models.GetLoadedModelByIdentifier(selected.modelIdentifier),
                playMode = ScenarioPlayMode.INDIVIDUAL,
            });
        }

        public static ScenarioSceneLoadOperation LoadScenarioForOrganization(ScenarioLoadInfo loadInfo)
        {
            return new ScenarioSceneLoadOperation(loadInfo.model);
        }
    }
}
