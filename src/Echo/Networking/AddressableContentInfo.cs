/*
 * Holds where addressable content is stored, the access token for that storage and the model
 * identifiers to load. It converts that set to and from JSON, and can pass the text through
 * EncryptionUtility.
 */
using Echo.Shared.Api;
using Newtonsoft.Json;

namespace Echo.Networking {
    public struct AddressableContentInfo {
        public string catalogStorageName;
        public string catalogStorageUrl;
        public string catalogStorageSasToken;
        public string[] modelIdentifiers;

        /// <summary>
        /// The storage fields are read from the user, while the identifier array is kept as passed.
        /// </summary>
        public AddressableContentInfo(UserInOrganization user, string[] modelIdentifiers) {
            catalogStorageName = user.storage;
            catalogStorageUrl = user.blob_storage_url;
            catalogStorageSasToken = user.blob_storage_sas_token;
            this.modelIdentifiers = modelIdentifiers;
        }

        public string ToJson(bool encrypt) {
            string json = JsonConvert.SerializeObject(this);

            if (encrypt) {
                json = EncryptionUtility.EncryptString(json);
            }

            return json;
        }

        /// <summary>
        /// The encrypted flag must match the one used with ToJson, since decryption runs on the raw
        /// text before it is deserialized.
        /// </summary>
        public static AddressableContentInfo FromJson(string jsonString, bool encrypted) {
            if (encrypted) {
                jsonString = EncryptionUtility.DecryptString(jsonString);
            }

            return JsonConvert.DeserializeObject<AddressableContentInfo>(jsonString);
        }
    }
}
