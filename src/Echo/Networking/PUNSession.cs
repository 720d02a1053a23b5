using System.Linq;
using System.Security.Cryptography;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Echo.Networking
{
    /// <summary>
    /// Helper class to get and set custom configuration of the room.
    /// </summary>
    public static class PUNSession
    {
        /// <summary>
        /// ROOM PROPERTIES
        /// Each scenario will have a session id property. This is used to identify which scenario to load when
        /// loading a review session. We need to store this separately, because ScenarioId references a database,
        /// and therefore many users can run the same scenario at the same time. Storing the editor name is
        /// unreliable.
        /// </summary>
        public const string SESSION_ID_PROPERTY = "SessionId";
        public const string SCENARIO_STARTED_PROPERTY = "ScenarioIsStarted";
        public const string VOICE_CHAT_READY_PROPERTY = "VoiceChatReady";
        public const string USES_AI_FEATURES_PROPERTY = "UsesAIFeatures";

        public const string AI_CHAT_FEATURE_KEY = "AIChatFeatureKey";

        // This one is a bit confusing. This is for the AI voice, some API endpoints refer to the voice feature as the TTS feature, we have it as the voice feature on our backend. Is what it is.
        // For clarity, we separate them here. Chat vs Voice.
        public const string AI_VOICE_FEATURE_KEY = "AIVoiceFeatureKey";
        public const string ORGANISATION_COLOR_PROPERTY = "OrganisationColor";
        public const string ADDRESSABLE_CONTENT_INFO_PROPERTY = "AddressableContentInfo";
        public const string USES_ORGANIZATION_LOBBY_PROPERTY = "UsesOrganizationLobby";
        public const string SUBSCRIPTION_TIER_PROPERTY = "SubscriptionTier";
        public const string SCENARIO_PLAY_MODE_PROPERTY = "ScenarioPlayMode";
        /// <summary>
        /// The scenario the guide chose, as the JSON of its ScenarioLoadInfo; its play mode is the
        /// ScenarioPlayMode property.
        /// </summary>
        public const string SCENARIO_LOAD_INFO_PROPERTY = "ScenarioLoadInfo";
        public const string ROOM_NAME_PREFIX = "EchoRoom";
        public const string FILE_CONTENT_INFO_PROPERTY = "FileContentInfo";
        public const string DATABASE_CONNECTION_INFO_PROPERTY = "DatabaseCredentials";
        public const string APP_VERSION_PROPERTY = "AppVersion";

        public const string PLAYTHROUGH_ID_PROPERTY = "PlaythroughIdentifier";
        public const string LANGUAGE_PROPERTY = "Language";

        public const string SCENARIO_POINTER_POSITION_PROPERTY = "ScenarioPointerPosition";

        public const string AI_INTERACTION_AMOUNT_PROPERTY = "AIInteractionAmount";
        public const string REACHED_DAILY_AI_INTERACTION_LIMIT_PROPERTY = "HasReachedDailyInteractionLimit";

        /// <summary>
        /// PLAYER PROPERTIES
        /// </summary>
        public const string IS_CONVERSING_WITH_AI_PROPERTY = "IsConversingWithAI";

        public const string PLAYER_SPAWN_POINT_ID_PROPERTY = "PlayerSpawnPointId";
        public const string USER_ID_PROPERTY = "UserId";

        /// <summary>
        /// Get a property from the current room. This is useful to get access to the room properties more easily.
        /// The result is returned with its generic type.
        /// The name of the property is one of the constants in the PUNSession class. This to try to prevent typos in the property names.
        /// </summary>
        public static T GetRoomProperty<T>(string name)
        {
            Room room = PhotonNetwork.CurrentRoom;

            if (room == null)
                return default;

            // A missing key or no room gives default(T), but a stored value of another type makes
            // the cast throw.
            return !room.CustomProperties.TryGetValue(name, out object value) ? default : (T) value;
        }

        /// <summary>
        /// Unlike GetRoomProperty, this throws if the key is missing.
        /// </summary>
        public static T GetProperty<T>(this RoomInfo room, string name)
        {
            return (T)room.CustomProperties[name];
        }

        /// <summary>
        /// Set a room property. This is agnostic to what is stored.
        /// </summary>
        public static void SetRoomProperty(string key, object value)
        {
            // Outside a room the write is dropped without any error.
            if (!PhotonNetwork.InRoom)
                return;

            Hashtable customProperties = new Hashtable
            {
                {key, value}
            };

            PhotonNetwork.CurrentRoom.SetCustomProperties(customProperties);
        }

        /// <summary>
        /// Increment an int value of a custom player property. If the property doesn't exist, the incremented value will be defined as the value.
        /// </summary>
        public static void IncrementIntValue(this Player player, string key, int value = 1)
        {
            if (player.CustomProperties.TryGetValue(key, out object playerValue))
            {
                // Reads the locally cached value. Two clients incrementing at once can both read
                // the same value, so one increment can be lost.
                int incrementedValue = (int) playerValue + value;

                Hashtable customProperties = new Hashtable
                {
                    {key, incrementedValue}
                };

                player.SetCustomProperties(customProperties);
            }
            else
            {
                Hashtable customProperties = new Hashtable
                {
                    {key, value}
                };

                player.SetCustomProperties(customProperties);
            }
        }

        /// <summary>
        /// Get a player property.
        /// </summary>
        public static bool TryGetPlayerProperty<T>(int actorNumber, string key, out T value)
        {
            value = default;

            if (!PhotonNetwork.InRoom)
                return false;

            if (!PhotonNetwork.CurrentRoom.Players.TryGetValue(actorNumber, out Player player))
                return false;

            if (!player.CustomProperties.TryGetValue(key, out object playerValue))
                return false;

            value = (T) playerValue;
            return true;
        }

        /// <summary>
        /// Set a bool value in the custom properties of a player. If a value was already set, it is overwritten.
        /// Can be used to for example set whether a user is done practising.
        /// This action is free to use by anyone. It is not master client only.
        /// </summary>
        public static void SetBoolValue(this Player player, string key, bool value, bool canDuplicate = false)
        {
            // Unless canDuplicate is set, writing the value already stored is skipped and nothing
            // is sent. The cast throws if the stored value has another type.
            if (player.CustomProperties.TryGetValue(key, out object playerValue) && !canDuplicate &&
                (bool) playerValue == value)
                return;

            Hashtable customProperties = new Hashtable {{key, value}};

            player.SetCustomProperties(customProperties);
        }

        public static void SetIntValue(this Player player, string key, int value, bool canDuplicate = false)
        {
            if (player.CustomProperties.TryGetValue(key, out object playerValue) && !canDuplicate &&
                (int) playerValue == value)
                return;

            Hashtable customProperties = new Hashtable {{key, value}};

            player.SetCustomProperties(customProperties);
        }

        public static void SetStringValue(this Player player, string key, string value, bool canDuplicate = false)
        {
            if (player.CustomProperties.TryGetValue(key, out object playerValue) && !canDuplicate &&
                (string) playerValue == value)
                return;

            Hashtable customProperties = new Hashtable {{key, value}};

            player.SetCustomProperties(customProperties);
        }
        
        /// <summary>
        /// Try to get a guide property. This can be both from the master client or from the local player.
        /// </summary>
        public static bool TryGetGuideProperty<T>(string key, out T value)
        {
            value = default;

            // Outside a room, only the guide application falls back to reading its own local
            // player.
            if (!EchoGuide.IsGuideApplication && !PhotonNetwork.InRoom)
                return false;

            // In a room the value is read from the master client, so guide values are expected on
            // the master.
            bool found = (PhotonNetwork.InRoom ? PhotonNetwork.MasterClient : PhotonNetwork.LocalPlayer).CustomProperties
                .TryGetValue(key, out object playerValue);

            if (!found)
                return false;

            value = (T) playerValue;
            return true;
        }

        /// <summary>
        /// Set a guide property. This can only be done if you are the guide.
        /// </summary>
        public static void SetGuideProperty(string key, object value)
        {
            // Non-guide applications silently skip the write.
            if (!EchoGuide.IsGuideApplication)
                return;

            Player player = PhotonNetwork.LocalPlayer;

            Hashtable customProperties = new Hashtable {{key, value}};

            player.SetCustomProperties(customProperties);
        }

        /// <summary>
        /// Get the number in the room, based on the actor numbers of the players.
        /// 1 for the Master Client, 2 for the player who joined second, etc.
        /// </summary>
        public static int GetNumberInRoom(this Player player)
        {
            if (!PhotonNetwork.InRoom)
                return 0;

            // Actor numbers are sorted so the position is by order of join, not by dictionary
            // order. Any gaps from players who left close up, so numbers can shift when someone
            // leaves.
            int[] actorNumbers = PhotonNetwork.CurrentRoom.Players.Keys.OrderBy(nr => nr).ToArray();

            for (int i = 0; i < actorNumbers.Length; i++)
            {
                if (actorNumbers[i] == player.ActorNumber)
                    return i + 1;
            }

            // Returns 0 if the player is not found in the current room.
            return 0;
        }

        /// <summary>
        /// Get the nickname of a player. If the player is a guest, the nickname is generated based on the number in the room.
        /// </summary>
        public static string GetUsername(Player player)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogError("Cannot get username. Not in a room.");
                return string.Empty;
            }

            string nickname = player.NickName;

            if (player.IsMasterClient)
                return nickname;

            // Guests are counted from zero after the master. For example, the third actor in order
            // of join gets number 3, which shows as "Explore (2)".
            int numberInRoom = player.GetNumberInRoom() - 1;
            return player.IsGuest() ? $"Explore ({numberInRoom})" : nickname;
        }

        public static bool IsGuest(this Player player)
        {
            // A player with no nickname counts as a guest.
            return string.IsNullOrEmpty(player.NickName);
        }
    }
}
