using System;
using System.Collections;
using System.Threading.Tasks;
using Echo.Shared.Api;
using UnityEngine.Networking;

namespace Echo.Networking
{
    /// <summary>
    /// Sends a request built by AzureFunctionsRequest and hands on its decrypted answer.
    /// </summary>
    public static class BackendRequest
    {
        public static IEnumerator Send(UnityWebRequest request, Action<DataRequestResult<string>> callback)
        {
            using (request)
            {
                yield return request.SendWebRequest();

                callback(request.result == UnityWebRequest.Result.Success
                    ? DataRequestResult<string>.CreateSuccess(EncryptionUtility.DecryptString(request.downloadHandler.text))
                    : DataRequestResult<string>.CreateError(request.error));
            }
        }

        /// <summary>
        /// The same for async code: the task ends with the decrypted answer.
        /// </summary>
        public static Task<DataRequestResult<string>> SendAsync(UnityWebRequest request)
        {
            var answer = new TaskCompletionSource<DataRequestResult<string>>();
            request.SendWebRequest().completed += _ =>
            {
                answer.SetResult(request.result == UnityWebRequest.Result.Success
                    ? DataRequestResult<string>.CreateSuccess(EncryptionUtility.DecryptString(request.downloadHandler.text))
                    : DataRequestResult<string>.CreateError(request.error));
                request.Dispose();
            };
            return answer.Task;
        }

        /// <summary>
        /// Sends the request and keeps a successful answer in the user's cache file.
        /// </summary>
        public static IEnumerator SendAndCache(UserInOrganization user, UnityWebRequest request, string cacheFileName, Action<DataRequestResult<string>> callback)
        {
            return Send(request, result =>
            {
                if (result.success)
                {
                    EchoApp.GetSharedSystem<CacheSystem>().StoreTextToCache(user, result.data, cacheFileName, true);
                }
                callback(result);
            });
        }

        /// <summary>
        /// The text an earlier SendAndCache kept for the user.
        /// </summary>
        public static DataRequestResult<string> ReadCache(UserInOrganization user, string cacheFileName)
        {
            CacheSystem cache = EchoApp.GetSharedSystem<CacheSystem>();
            string text = cache.FileExists(user, cacheFileName) ? cache.ReadTextFromCache(cache.GetCachePathForUser(user, cacheFileName)) : null;
            return string.IsNullOrEmpty(text)
                ? DataRequestResult<string>.CreateError("Nothing in the cache: " + cacheFileName)
                : DataRequestResult<string>.CreateSuccess(text);
        }
    }
}
