using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Echo.AI;
using Echo.Networking;
using Echo.Scenario;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenAI.Files;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// The AI services of My Echo, which also keeps the reference file each AI character's
    /// assistant was given.
    /// </summary>
    public class MyEchoAISystem : AISystem
    {
        private readonly Dictionary<string, string> _referenceFiles = new();

        /// <summary>
        /// The name of the character's reference file; null when it has none.
        /// </summary>
        public string GetReferenceFileName(string characterIdentifier)
        {
            return _referenceFiles.TryGetValue(characterIdentifier, out string fileName) ? fileName : null;
        }

        /// <summary>
        /// Fetches which reference file the AI characters of the scenarios have.
        /// </summary>
        public void DownloadFilesForAssistantsInScenarios(ScenarioData[] scenarios, Action<AIFileDownloadStatus> status)
        {
            string[] characters = scenarios.Where(scenario => scenario.scenarioContent != null)
                .SelectMany(scenario => scenario.scenarioContent.aiCharacters)
                .Select(character => character.characterIdentifier).ToArray();
            status(new AIFileDownloadStatus { resultCount = 0, totalCount = characters.Length });

            UserInOrganization user = EchoApp.GetSharedSystem<AuthenticationSystem>().currentUser;
            var parameters = new JObject { ["characterIdentifiers"] = new JArray(characters) };
            StartCoroutine(BackendRequest.Send(AzureFunctionsRequest.Post(user, parameters, "GetAIAssistantFileList"), result =>
            {
                if (result.success)
                {
                    foreach (KeyValuePair<string, string> file in JsonConvert.DeserializeObject<Dictionary<string, string>>(result.data))
                    {
                        _referenceFiles[file.Key] = file.Value;
                    }
                }
                status(new AIFileDownloadStatus { IsDone = true, success = result.success, resultCount = characters.Length, totalCount = characters.Length });
            }));
        }

        private readonly Dictionary<string, string> _referenceFileIds = new();

        /// <summary>
        /// Uploads the character's reference file for its assistant's file search and has the
        /// backend list it for the character.
        /// </summary>
        public IEnumerator UploadReferenceFileRoutine(string characterIdentifier, string fileName, byte[] bytes)
        {
            Task<FileResponse> upload = OpenAIClient.FilesEndpoint.UploadFileAsync(new FileUploadRequest(new MemoryStream(bytes), fileName, "assistants"));
            yield return new WaitUntil(() => upload.IsCompleted);
            _referenceFiles[characterIdentifier] = fileName;
            _referenceFileIds[characterIdentifier] = upload.Result.Id;
            yield return SendFileChange("UploadAIAssistantFile", new JObject { ["characterIdentifier"] = characterIdentifier, ["fileName"] = fileName, ["fileId"] = upload.Result.Id });
        }

        /// <summary>
        /// Deletes the character's reference file and has the backend no longer list it; the
        /// file itself is deleted here only when it was uploaded in this session, as only then
        /// its id is known here.
        /// </summary>
        public IEnumerator DeleteReferenceFileRoutine(string characterIdentifier)
        {
            if (_referenceFileIds.Remove(characterIdentifier, out string fileId))
            {
                Task<bool> deletion = OpenAIClient.FilesEndpoint.DeleteFileAsync(fileId);
                yield return new WaitUntil(() => deletion.IsCompleted);
            }
            _referenceFiles.Remove(characterIdentifier);
            yield return SendFileChange("DeleteAIAssistantFile", new JObject { ["characterIdentifier"] = characterIdentifier });
        }

        private static IEnumerator SendFileChange(string function, JObject parameters)
        {
            UserInOrganization user = EchoApp.GetSharedSystem<AuthenticationSystem>().currentUser;
            return BackendRequest.Send(AzureFunctionsRequest.Post(user, parameters, function), result =>
            {
                if (!result.success)
                {
                    Debug.LogError($"[{nameof(MyEchoAISystem)}] {result.error}");
                }
            });
        }
    }
}
