using System;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Api;
using Newtonsoft.Json;

namespace Echo
{
    /// <summary>
    /// Holds the organisation's scenarios (and, for the editor, their creation data and the
    /// templates), downloaded or loaded from the cache.
    /// </summary>
    public class ScenarioSystem : EchoSystem
    {
        private const string CACHE_FILE_NAME = "Scenarios.cache";

        private ScenarioData[] _loadedScenarios;
        private ScenarioData[] _loadedTemplates;
        private ScenarioCreationData[] _loadedCreationData;

        public bool HasLoadedScenarios => _loadedScenarios != null;

        /// <summary>
        /// The scenario chosen to play.
        /// </summary>
        public ScenarioData SelectedScenario { get; set; }

        /// <returns>Null until scenarios are loaded.</returns>
        public ScenarioData[] GetLoadedScenarios()
        {
            return _loadedScenarios;
        }

        public ScenarioData[] GetLoadedTemplates()
        {
            return _loadedTemplates;
        }

        public ScenarioCreationData[] GetLoadedCreationData()
        {
            return _loadedCreationData;
        }

        public void DownloadScenarios(UserInOrganization user, ScenarioDownloadOptions options, Action<RequestResult> callback)
        {
            var parameters = new DatabaseConnectionParameters(user).ToJObject();
            parameters[nameof(options.onlyPublished)] = options.onlyPublished;
            StartCoroutine(BackendRequest.SendAndCache(user, AzureFunctionsRequest.Post(user, parameters, "GetScenarioList"), CACHE_FILE_NAME,
                result => callback(Parse(result, ref _loadedScenarios))));
        }

        public void LoadScenarios(UserInOrganization user, Action<RequestResult> callback)
        {
            callback(Parse(BackendRequest.ReadCache(user, CACHE_FILE_NAME), ref _loadedScenarios));
        }

        public void DownloadTemplates(UserInOrganization user, Action<RequestResult> callback)
        {
            StartCoroutine(BackendRequest.Send(AzureFunctionsRequest.Get(user, "GetTemplateList"),
                result => callback(Parse(result, ref _loadedTemplates))));
        }

        public void DownloadScenarioCreationData(UserInOrganization user, Action<RequestResult> callback)
        {
            StartCoroutine(BackendRequest.Send(AzureFunctionsRequest.Get(user, "GetScenarioCreationDataList"),
                result => callback(Parse(result, ref _loadedCreationData))));
        }

        /// <summary>
        /// A failed request keeps what was loaded before.
        /// </summary>
        private static RequestResult Parse<T>(DataRequestResult<string> json, ref T[] loaded)
        {
            if (!json.success)
            {
                return RequestResult.CreateError(json.error);
            }
            loaded = JsonConvert.DeserializeObject<T[]>(json.data);
            return RequestResult.CreateSuccess();
        }
    }
}
