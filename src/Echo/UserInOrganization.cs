using System;
using Echo.Networking;

namespace Echo
{
    /// <summary>
    /// The signed-in user and the organisation they belong to, as the sign-in hands it over: where
    /// its content is stored, where its API is, and its identity.
    /// </summary>
    [Serializable]
    public class UserInOrganization
    {
        private const string IndividualOrganizationPrefix = "individual-";
        private const string TeamOrganizationPrefix = "team-";

        public string email;
        public string organization;
        public string language;
        public bool uses_public_storage;
        public string storage;
        public string blob_storage_url;
        /// <summary>
        /// Includes its leading '?', so it can be appended to a storage URL as it is.
        /// </summary>
        public string blob_storage_sas_token;
        /// <summary>
        /// Base URL of the organisation's API; function names are appended to it.
        /// </summary>
        public string api_url;
        public string api_access_token;
        /// <summary>
        /// The organisation's keys to the AI chat and AI voice credentials; empty without AI
        /// features.
        /// </summary>
        public string ai_chat_feature_key;
        public string ai_voice_feature_key;
        public OrganizationContent organization_content = new();

        public bool UsesPublicStorage()
        {
            return uses_public_storage;
        }

        /// <summary>
        /// Public-storage organisations of a single person are named "individual-...".
        /// </summary>
        public bool HasIndividualAccount()
        {
            return organization != null && organization.StartsWith(IndividualOrganizationPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Public-storage organisations of a team are named "team-...".
        /// </summary>
        public bool HasTeamAccount()
        {
            return organization != null && organization.StartsWith(TeamOrganizationPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Takes the storage a session host shared, so a guest loads the host's content.
        /// </summary>
        public UserInOrganization SetProperties(AddressableContentInfo info)
        {
            storage = info.catalogStorageName;
            blob_storage_url = info.catalogStorageUrl;
            blob_storage_sas_token = info.catalogStorageSasToken;
            return this;
        }
    }

    [Serializable]
    public class OrganizationContent
    {
        /// <summary>
        /// "#RRGGBB" or "#RRGGBBAA"; empty when the organisation has no colour of its own.
        /// </summary>
        public string identityColor;
    }
}
