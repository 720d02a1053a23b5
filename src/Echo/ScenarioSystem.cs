/*
 * Keeps three arrays in memory, the scenarios, the templates and the editor's creation data, each
 * replaced as a whole when a backend request returns a JSON array successfully. Only the scenario
 * list request is given the cache file name, which LoadScenarios reads back with ReadCache to fill
 * the list without a request. Every editor change goes through ChangeRoutine, which posts one
 * named function with the organisation parameters and a payload, then requests all three lists
 * again in turn. A failed request is logged or handed to the caller's callback and leaves the
 * previous array in place.
 */
using System;
using System.Collections;
using System.Linq;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Holds the organisation's scenarios (and, for the editor, their creation data and the
    /// templates), downloaded or loaded from the cache. The editor's changes are sent to the
    /// backend, after which the lists are downloaded again, so they show the change.
    /// </summary>
    public class ScenarioSystem : EchoSystem
    {
        /// <summary>
        /// Passed with the user both when the scenario list is downloaded and when LoadScenarios
        /// reads it back, so the two must use the same name.
        /// </summary>
        private const string CACHE_FILE_NAME = "Scenarios.cache";

        /// <summary>
        /// Null until the first successful parse, which HasLoadedScenarios and GetLoadedScenarios
        /// expose.
        /// </summary>
        private ScenarioData[] _loadedScenarios;
        private ScenarioData[] _loadedTemplates;
        private ScenarioCreationData[] _loadedCreationData;

        public bool HasLoadedScenarios => _loadedScenarios != null;

        /// <summary>
        /// The scenario chosen to play, or to edit.
        /// </summary>
        public ScenarioData SelectedScenario { get; set; }

        /// <returns>Null until scenarios are loaded.</returns>
        public ScenarioData[] GetLoadedScenarios()
        {
            return _loadedScenarios;
        }

        public ScenarioData[] GetLoadedScenarioTemplates()
        {
            return _loadedTemplates;
        }

        public ScenarioCreationData[] GetLoadedScenarioCreationData()
        {
            return _loadedCreationData;
        }

        public void SetSelectedScenario(ScenarioData scenario)
        {
            SelectedScenario = scenario;
        }

        /// <returns>Creation data without an identifier (not valid) and with empty content when the scenario has none.</returns>
        public ScenarioCreationData GetCreationDataByIdentifier(string scenarioIdentifier)
        {
            // On a struct array FirstOrDefault yields default(ScenarioCreationData) when nothing
            // matches, whose null identifier makes IsValid false. The ??= then gives that copy
            // empty content, and since it is a copy, the loaded array is left as it was.
            ScenarioCreationData data = (_loadedCreationData ?? Array.Empty<ScenarioCreationData>()).FirstOrDefault(c => c.scenarioIdentifier == scenarioIdentifier);
            data.scenarioContent ??= new ScenarioCreationContent();
            return data;
        }

        /// <returns>default(ScenarioData) when no scenario has that title.</returns>
        public ScenarioData GetScenarioByTitle(string title)
        {
            // The null-conditional skips entries without content; with duplicate titles the first
            // in array order wins.
            return (_loadedScenarios ?? Array.Empty<ScenarioData>()).FirstOrDefault(s => s.scenarioContent?.meta.title == title);
        }

        public ScenarioData GetTemplateByTitle(string title)
        {
            return (_loadedTemplates ?? Array.Empty<ScenarioData>()).FirstOrDefault(s => s.scenarioContent?.meta.title == title);
        }

        public void DownloadScenarios(UserInOrganization user, ScenarioDownloadOptions options, Action<RequestResult> callback)
        {
            StartCoroutine(DownloadScenarioListRoutine(user, options, callback));
        }

        private IEnumerator DownloadScenarioListRoutine(UserInOrganization user, ScenarioDownloadOptions options, Action<RequestResult> callback)
        {
            var parameters = new DatabaseConnectionParameters(user).ToJObject();
            // Adds the flag under its field name, "onlyPublished", beside organization and
            // storage.
            parameters[nameof(options.onlyPublished)] = options.onlyPublished;
            // Parse runs on completion and replaces _loadedScenarios only when the request
            // succeeded.
            return BackendRequest.SendAndCache(user, AzureFunctionsRequest.Post(user, parameters, "GetScenarioList"), CACHE_FILE_NAME,
                result => callback(Parse(result, ref _loadedScenarios)));
        }

        public void LoadScenarios(UserInOrganization user, Action<RequestResult> callback)
        {
            // Runs synchronously: the callback fires before this method returns, and a failed read
            // keeps the current list.
            callback(Parse(BackendRequest.ReadCache(user, CACHE_FILE_NAME), ref _loadedScenarios));
        }

        public void DownloadTemplates(UserInOrganization user, Action<RequestResult> callback)
        {
            StartCoroutine(DownloadTemplateListRoutine(user, callback));
        }

        private IEnumerator DownloadTemplateListRoutine(UserInOrganization user, Action<RequestResult> callback)
        {
            return BackendRequest.Send(AzureFunctionsRequest.Get(user, "GetTemplateList"), result => callback(Parse(result, ref _loadedTemplates)));
        }

        public void DownloadScenarioCreationData(UserInOrganization user, Action<RequestResult> callback)
        {
            StartCoroutine(DownloadCreationDataRoutine(user, callback));
        }

        /// <summary>
        /// Downloads the scenarios and the templates.
        /// </summary>
        public IEnumerator DownloadScenariosRoutine(UserInOrganization user, ScenarioDownloadOptions options)
        {
            // With LogFailure as callback, failures are only logged, and the template download
            // still runs after a failed scenario download.
            yield return DownloadScenarioListRoutine(user, options, LogFailure);
            yield return DownloadTemplateListRoutine(user, LogFailure);
        }

        public IEnumerator DownloadCreationDataRoutine(UserInOrganization user, Action<RequestResult> callback = null)
        {
            // Without a callback a failure is only logged; ChangeRoutine calls it this way.
            return BackendRequest.Send(AzureFunctionsRequest.Get(user, "GetScenarioCreationDataList"),
                result => (callback ?? LogFailure)(Parse(result, ref _loadedCreationData)));
        }

        /// <summary>
        /// Creates the scenario, or overwrites the one with its identifier.
        /// </summary>
        public IEnumerator UploadScenarioRoutine(UserInOrganization user, ScenarioData scenario)
        {
            // The whole struct, content included, is serialised under the key "scenario"; the
            // backend function decides between creating and overwriting.
            return ChangeRoutine(user, "UploadScenario", "scenario", JObject.FromObject(scenario));
        }

        public IEnumerator UploadTemplateRoutine(UserInOrganization user, ScenarioData template)
        {
            // Templates are sent under the same key as scenarios, "scenario".
            return ChangeRoutine(user, "UploadTemplate", "scenario", JObject.FromObject(template));
        }

        public IEnumerator UploadCreationDataRoutine(UserInOrganization user, ScenarioCreationData creationData)
        {
            return ChangeRoutine(user, "UploadScenarioCreationData", "creationData", JObject.FromObject(creationData));
        }

        public IEnumerator PublishRoutine(UserInOrganization user, string scenarioIdentifier)
        {
            return ChangeRoutine(user, "PublishScenario", "scenarioIdentifier", scenarioIdentifier);
        }

        public IEnumerator UnPublishRoutine(UserInOrganization user, string scenarioIdentifier)
        {
            return ChangeRoutine(user, "UnPublishScenario", "scenarioIdentifier", scenarioIdentifier);
        }

        public IEnumerator DeleteScenarioRoutine(UserInOrganization user, string scenarioIdentifier)
        {
            return ChangeRoutine(user, "DeleteScenario", "scenarioIdentifier", scenarioIdentifier);
        }

        public IEnumerator DeleteTemplateRoutine(UserInOrganization user, string templateIdentifier)
        {
            // A template's identifier is sent under "scenarioIdentifier" too.
            return ChangeRoutine(user, "DeleteTemplate", "scenarioIdentifier", templateIdentifier);
        }

        public IEnumerator DeleteCreationDataRoutine(UserInOrganization user, string scenarioIdentifier)
        {
            return ChangeRoutine(user, "DeleteScenarioCreationData", "scenarioIdentifier", scenarioIdentifier);
        }

        /// <summary>
        /// Sends one change, then downloads the scenarios, templates and creation data again.
        /// </summary>
        private IEnumerator ChangeRoutine(UserInOrganization user, string function, string key, JToken value)
        {
            var parameters = new DatabaseConnectionParameters(user).ToJObject();
            // The payload sits beside organization and storage; a string identifier becomes a
            // JValue by implicit conversion to JToken.
            parameters[key] = value;
            // Only success and error are kept from the result; a failure is logged, and the
            // routine still goes on to the downloads below.
            yield return BackendRequest.Send(AzureFunctionsRequest.Post(user, parameters, function),
                result => LogFailure(result.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(result.error)));
            // Default options have onlyPublished false, so the editor gets unpublished scenarios
            // as well.
            yield return DownloadScenariosRoutine(user, ScenarioDownloadOptions.Default);
            // Creation data comes last, so all three lists have been requested again once the
            // routine ends.
            yield return DownloadCreationDataRoutine(user);
        }

        private static void LogFailure(RequestResult result)
        {
            if (!result.success)
            {
                // Prefixed with the class name so the message shows where it came from.
                Debug.LogError($"[{nameof(ScenarioSystem)}] {result.error}");
            }
        }

        /// <summary>
        /// A failed request keeps what was loaded before.
        /// </summary>
        private static RequestResult Parse<T>(DataRequestResult<string> json, ref T[] loaded)
        {
            // On failure the ref target is not assigned, so the previously loaded array stays.
            if (!json.success)
            {
                return RequestResult.CreateError(json.error);
            }
            // Replaces the whole array rather than merging, so entries absent from the response
            // disappear.
            loaded = JsonConvert.DeserializeObject<T[]>(json.data);
            return RequestResult.CreateSuccess();
        }
    }
}
