using System;
using Echo.Networking;

namespace Echo
{
    /// <summary>
    /// What the Explore app shares with the session: the storage a host hands its guests and the
    /// scenario that is to be loaded.
    /// </summary>
    public class ExploreMultiplayerSystem : EchoSystem
    {
        /// <summary>
        /// Asks the app to change the scenario's state, such as to start loading it.
        /// </summary>
        public event Action<ScenarioStateChangeRequest> ScenarioStateChangeRequested;
        public event Action LeftRoom;
        public event Action<LobbySceneLoadType> LobbySceneLoadEvent;

        /// <summary>
        /// The storage of the session's content, as the host shares it.
        /// </summary>
        public AddressableContentInfo SharedAddressableInfo { get; set; }

        /// <summary>
        /// The scenario the session loads.
        /// </summary>
        public ScenarioLoadInfo SharedScenarioLoadInfo { get; private set; }

        /// <summary>
        /// Sets the scenario to load and asks the app to start loading it.
        /// </summary>
        public void RequestScenarioLoad(ScenarioLoadInfo loadInfo)
        {
            SharedScenarioLoadInfo = loadInfo;
            ScenarioStateChangeRequested?.Invoke(ScenarioStateChangeRequest.SCENARIO_LOAD_STARTED);
        }
    }
}
