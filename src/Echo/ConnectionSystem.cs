/*
 * Sends plain GET requests to the configured API address from coroutines, so results arrive on a
 * later frame. CheckConnection stores whether the request succeeded in HasConnection and raises
 * ConnectionResult. CheckVersion fetches the version function's response text and hands it to the
 * callback, or an error result with the request's error.
 */
using System;
using System.Collections;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo
{
    /// <summary>
    /// Checks whether the backend can be reached and which app version it expects.
    /// </summary>
    public class ConnectionSystem : EchoSystem
    {
        private const string VersionFunction = "GetAppVersion";

        [SerializeField] private string _apiUrl;

        /// <summary>
        /// Raised with the outcome of each CheckConnection.
        /// </summary>
        public event Action<bool> ConnectionResult;

        /// <summary>
        /// The outcome of the last connection check; false before the first.
        /// </summary>
        public bool HasConnection { get; private set; }

        public void CheckConnection()
        {
            StartCoroutine(CheckConnectionRoutine());
        }

        public void CheckVersion(Action<DataRequestResult<string>> callback)
        {
            StartCoroutine(CheckVersionRoutine(callback));
        }

        private IEnumerator CheckConnectionRoutine()
        {
            using (UnityWebRequest request = UnityWebRequest.Get(_apiUrl))
            {
                yield return request.SendWebRequest();

                // Any non-success result, including an HTTP error status, counts as no connection.
                HasConnection = request.result == UnityWebRequest.Result.Success;
                ConnectionResult?.Invoke(HasConnection);
            }
        }

        private IEnumerator CheckVersionRoutine(Action<DataRequestResult<string>> callback)
        {
            // The function name is appended directly, so _apiUrl must end with its separator; for
            // example, a base ending in '/' yields that base followed by GetAppVersion.
            using (UnityWebRequest request = UnityWebRequest.Get(_apiUrl + VersionFunction))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("[ConnectionSystem] Failed retrieving the app version: " + request.error);
                    callback?.Invoke(DataRequestResult<string>.CreateError(request.error));
                    yield break;
                }

                // Trim removes surrounding whitespace, such as a trailing newline, from the
                // response body.
                callback?.Invoke(DataRequestResult<string>.CreateSuccess(request.downloadHandler.text.Trim()));
            }
        }
    }
}
