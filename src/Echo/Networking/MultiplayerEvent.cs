/*
 * Fixes the byte codes that EchoNetwork casts each event to before it raises it with Photon. The
 * values are written out rather than left to their order, so moving a member keeps its code; every
 * client has to agree on the same numbers for an event to be read correctly.
 */
namespace Echo.Networking
{
    /// <summary>
    /// The Photon event codes of the sessions (below 200, which Photon keeps for itself).
    /// </summary>
    public enum MultiplayerEvent : byte
    {
        INSTANTIATION = 1,
        GUIDE_INITIALIZING_SCENARIO_SCENE = 2,
        GUIDE_INITIALIZED_SCENARIO_SCENE = 3,
        STARTED_SCENARIO = 4,
        PAUSED_SCENARIO = 5,
        CONTINUED_SCENARIO = 6,
        STOPPED_SCENARIO = 7,
        RELOADED_SCENARIO = 8,
        SCENARIO_CHANGED = 9,
        SCENARIO_INSTANCE_CHANGE = 10,
        PARAMETER_NETWORK_EXTENSION = 11,
        SCENARIO_INITIALIZED = 12,
        PARAMETER_UPDATE_REQUEST = 13,
        NETWORK_EXTENSION_UPDATE = 14,
        PARAMETER_UPDATE_CANCEL_REQUEST = 15,
        SCENARIO_RELOAD_REQUEST = 16,
        AI_ACTION = 23,
        AI_CHAT_MESSAGE = 24,
        AI_CHAT_LOADING = 25,
        AI_CHAT_LOADING_CANCELLED = 26,
    }
}
