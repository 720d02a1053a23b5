/*
 * Appends a storage access token to web requests aimed at the two content storage hosts. The token
 * is chosen by application type and, in the Explore app, by user type.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Echo.Networking {
    public static class AddressableWebRequestTransformer {
        /// <summary>
        /// Explore guests take the token from the addressable info shared through multiplayer
        /// instead of an account of their own. An unknown app type logs a warning and returns
        /// empty. The Create app, an Explore user of type NONE and any other unmatched case also
        /// return an empty string.
        /// </summary>
        private static string GetSasTokenForApp() {
            switch (EchoApp.GetAppType())
            {
                case EchoAppType.UNKNOWN:
                    Debug.LogWarning("No application type set for the current application.");
                    break;
                case EchoAppType.GUIDE:
                    return EchoGuide.authentication.currentUser.blob_storage_sas_token;
                case EchoAppType.EXPLORE:
                    switch (EchoExplore.UserType)
                    {
                        case ExploreUserType.NONE:
                            return string.Empty;
                        case ExploreUserType.GUEST:
                            return EchoExplore.multiplayer.SharedAddressableInfo.catalogStorageSasToken;
                        case ExploreUserType.REGISTERED:
                            return EchoExplore.authentication.currentUser.blob_storage_sas_token;
                    }

                    break;
                case EchoAppType.CREATE:
                    break;
            }

            return string.Empty;
        }
        
        public static void WebRequestOverrideFunc(UnityWebRequest request) {
            if (request.url.StartsWith("https://contentdev.storage.example/")
                || request.url.StartsWith("https://content.storage.example/")) {
                var sasToken = GetSasTokenForApp();
                // No separator is inserted, so the token text is appended as it is, and an empty
                // token leaves the URL unchanged.
                request.url += sasToken;
            }
        }
    }
}
