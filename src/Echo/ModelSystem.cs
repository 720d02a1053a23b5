/*
 * Keeps the organisation's model list, either fetched from the backend's GetModelList function or
 * read from the cached copy; both paths pass the JSON to Load, which replaces loadedModels with
 * the parsed array on success and hands the caller's callback a RequestResult.
 */
using System;
using System.Linq;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Api;
using Newtonsoft.Json;

namespace Echo
{
    /// <summary>
    /// Holds the organisation's models (environments), downloaded or loaded from the cache.
    /// </summary>
    public class ModelSystem : EchoSystem
    {
        private const string CACHE_FILE_NAME = "Models.cache";

        public ModelData[] loadedModels = Array.Empty<ModelData>();

        /// <returns>default(ModelData) when no loaded model has that identifier.</returns>
        public ModelData GetLoadedModelByIdentifier(string modelIdentifier)
        {
            return loadedModels.FirstOrDefault(model => model.modelIdentifier == modelIdentifier);
        }

        public void DownloadModels(UserInOrganization user, Action<RequestResult> callback)
        {
            // Uses the same cache file name that LoadModels reads.
            StartCoroutine(BackendRequest.SendAndCache(user, AzureFunctionsRequest.Get(user, "GetModelList"), CACHE_FILE_NAME,
                result => callback(Load(result))));
        }

        public void LoadModels(UserInOrganization user, Action<RequestResult> callback)
        {
            // The callback runs synchronously, before LoadModels returns.
            callback(Load(BackendRequest.ReadCache(user, CACHE_FILE_NAME)));
        }

        private RequestResult Load(DataRequestResult<string> json)
        {
            // On failure the previously loaded models stay in place and only the error is
            // reported.
            if (!json.success)
            {
                return RequestResult.CreateError(json.error);
            }
            loadedModels = JsonConvert.DeserializeObject<ModelData[]>(json.data);
            return RequestResult.CreateSuccess();
        }
    }
}
