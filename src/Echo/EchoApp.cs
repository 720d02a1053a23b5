using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Echo.AI;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.VoiceChat;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// The app object: it creates the shared systems its app type needs and answers the static
    /// questions the other scripts ask about the running app.
    /// </summary>
    public class EchoApp : MonoBehaviour
    {
        /// <summary>
        /// The systems of each app type, in the order they are created.
        /// </summary>
        private static readonly Dictionary<EchoAppType, Type[]> SystemsPerAppType = new()
        {
            {
                EchoAppType.EXPLORE, new[]
                {
                    typeof(CacheSystem), typeof(AuthenticationSystem), typeof(ConnectionSystem), typeof(ColorPresetSystem),
                    typeof(InteractableSystem), typeof(ModelSystem), typeof(ScenarioSystem), typeof(ImageFileSystem),
                    typeof(VideoFileSystem), typeof(AnalyticsSystem), typeof(AISystem), typeof(AddressableContentSystem),
                    typeof(ExploreContentSystem), typeof(ExploreMultiplayerSystem), typeof(ScreenSystem), typeof(ExploreStateSystem),
                    typeof(ScenarioPlayingSystem), typeof(AIChatSystem), typeof(VoiceChatSystem),
                }
            },
            {
                EchoAppType.GUIDE, new[]
                {
                    typeof(CacheSystem), typeof(AuthenticationSystem), typeof(ConnectionSystem), typeof(ColorPresetSystem),
                    typeof(InteractableSystem), typeof(ModelSystem), typeof(ScenarioSystem), typeof(ImageFileSystem),
                    typeof(VideoFileSystem), typeof(AISystem), typeof(AddressableContentSystem), typeof(GuideContentSystem),
                    typeof(ScenarioPlayingSystem), typeof(GuideSpectatingSystem), typeof(GuidePlayerSystem),
                }
            },
            {
                EchoAppType.CREATE, new[]
                {
                    typeof(CacheSystem), typeof(AuthenticationSystem), typeof(ConnectionSystem), typeof(ColorPresetSystem),
                    typeof(InteractableSystem), typeof(ModelSystem), typeof(ScenarioSystem), typeof(ImageFileSystem),
                    typeof(VideoFileSystem), typeof(AISystem), typeof(CreateContentSystem),
                }
            },
            {
                EchoAppType.MY_ECHO, new[]
                {
                    typeof(CacheSystem), typeof(AuthenticationSystem), typeof(ConnectionSystem), typeof(ColorPresetSystem),
                    typeof(ModelSystem), typeof(ScenarioSystem), typeof(ImageFileSystem), typeof(MyEchoAISystem),
                    typeof(MyEchoContentSystem),
                }
            },
        };

        /// <summary>
        /// The serialized fields of the systems, as the app object's prefab holds them. Values
        /// written as %NAME% come from that setting of the environment at run time.
        /// </summary>
        private const string SystemSettingsResource = "SystemSettings.json";

        [SerializeField] private EchoAppType _appType;

        private static EchoApp _instance;
        private readonly List<EchoSystem> _systems = new();

        private void Awake()
        {
            _instance = this;

            // The systems are added while their object is inactive, so every Awake runs after all
            // of them exist and can look the others up.
            var systemsObject = new GameObject("Systems");
            systemsObject.SetActive(false);
            systemsObject.transform.SetParent(transform);
            JObject settings = LoadSystemSettings();
            if (SystemsPerAppType.TryGetValue(_appType, out Type[] systemTypes))
            {
                foreach (Type systemType in systemTypes)
                {
                    var system = (EchoSystem)systemsObject.AddComponent(systemType);
                    if (settings.TryGetValue(systemType.Name, out JToken systemSettings))
                    {
                        JsonUtility.FromJsonOverwrite(Environment.ExpandEnvironmentVariables(systemSettings.ToString()), system);
                    }
                    _systems.Add(system);
                }
            }
            systemsObject.SetActive(true);
        }

        private static JObject LoadSystemSettings()
        {
            using Stream stream = typeof(EchoApp).Assembly.GetManifestResourceStream(SystemSettingsResource);
            using var reader = new StreamReader(stream);
            return JObject.Parse(reader.ReadToEnd());
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Gets the running app's system of type T (or of a subclass of T).
        /// </summary>
        /// <param name="required">Whether a missing system is logged as an error.</param>
        /// <returns>Null when the app has no such system or is not running.</returns>
        public static T GetSharedSystem<T>(bool required = true) where T : EchoSystem
        {
            T system = _instance == null ? null : _instance._systems.OfType<T>().FirstOrDefault();
            if (system == null && required)
            {
                Debug.LogError($"[{nameof(EchoApp)}] There is no shared system of type {typeof(T).Name}.");
            }
            return system;
        }

        public static EchoAppType GetAppType()
        {
            return _instance == null ? EchoAppType.UNKNOWN : _instance._appType;
        }

        public static bool HasCommandLineArgument(string argument)
        {
            return Environment.GetCommandLineArgs().Contains(argument);
        }

        /// <summary>
        /// Whether a scenario is being played.
        /// </summary>
        public static bool GetIsPlayingScenario()
        {
            return GetAppType() == EchoAppType.EXPLORE && EchoExplore.CurrentState == ExploreState.PLAYING_SCENARIO;
        }

        /// <summary>
        /// Whether what the player does is shared with the other players of a session.
        /// </summary>
        public static bool ShouldSynchronizeClients()
        {
            return PhotonNetwork.InRoom && GetAppType() == EchoAppType.EXPLORE && EchoExplore.SessionType == ExploreSessionType.TEAM;
        }

        /// <summary>
        /// The scenario being played, which AI interactions are counted for; in a team session the
        /// one the guide shared.
        /// </summary>
        public static string GetCurrentSessionId()
        {
            if (EchoExplore.SessionType == ExploreSessionType.TEAM)
            {
                return EchoExplore.multiplayer.SharedScenarioLoadInfo.scenarioIdentifier;
            }
            return EchoExplore.scenario.SelectedScenario.scenarioIdentifier;
        }

        /// <summary>
        /// A team session counts its interactions in the room, whose property tells the limit.
        /// </summary>
        public static bool GetHasReachedDailyAIInteractionLimit()
        {
            if (ShouldSynchronizeClients())
            {
                return PUNSession.GetRoomProperty<bool>(PUNSession.REACHED_DAILY_AI_INTERACTION_LIMIT_PROPERTY);
            }
            return GetSharedSystem<AnalyticsSystem>(false)?.HasReachedDailyAIInteractionLimit ?? false;
        }

        /// <summary>
        /// Whether the signed-in user's organisation has the AI features.
        /// </summary>
        public static bool CanUseAIFeatures()
        {
            UserInOrganization user = GetSharedSystem<AuthenticationSystem>(false)?.currentUser;
            return !string.IsNullOrEmpty(user?.ai_chat_feature_key);
        }

        /// <summary>
        /// Deletes every downloaded file the cache holds, for all users.
        /// </summary>
        public static void ClearFileCache()
        {
            if (Directory.Exists(CacheSystem.CacheRoot))
            {
                Directory.Delete(CacheSystem.CacheRoot, true);
            }
        }
    }
}
