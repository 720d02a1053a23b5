/*
 * Keeps three in-memory lists (interactables, interactable groups and interactable creation data),
 * each filled by a coroutine that fetches from a named server function, decrypts the response with
 * EncryptionUtility and parses it with ScenarioJsonUtility. The interactable list can also be
 * loaded from a per-user cache file, read synchronously or with await. Every loader reports
 * through an optional callback carrying a DataRequestResult, either an error or the parsed array.
 * The decrypted text of the last interactable download is kept, so
 * LoadAndSaveInteractableDataFromDownloadedJson can write it to the cache afterwards. Lookups and
 * relation helpers scan the loaded interactable array.
 */
using System;
using System.Linq;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Echo.Networking;
using Echo.Shared.Api;
using Echo.Scenario;

namespace Echo
{
    public class InteractableSystem : EchoSystem
    {
        /// <summary>
        /// Null until the first successful load; each load replaces the whole array, whether it
        /// comes from a download, the cache or the saved download.
        /// </summary>
        private InteractableData[] _loadedInteractables;
        private InteractableGroup[] _loadedInteractableGroups;
        private InteractableCreateData[] _loadedCreationData;
        /// <summary>
        /// Text read from the cache file by the last successful cache load, before parsing.
        /// </summary>
        private string _cachedInteractablesJson;
        /// <summary>
        /// Decrypted text of the last successful interactable download; a failed download leaves
        /// the earlier text in place.
        /// </summary>
        private string _downloadedInteractableJson;

        /// <summary>
        /// File name resolved under each user's own cache path by CacheSystem.
        /// </summary>
        private const string CACHE_FILE_NAME = "Interactables.cache";

        /// <summary>
        /// False both before any load and when the parsed list is empty.
        /// </summary>
        public bool HasLoadedInteractables => _loadedInteractables != null && _loadedInteractables.Length > 0;

        public InteractableData[] GetLoadedInteractables()
        {
            if (_loadedInteractables == null)
            {
                // Gives callers an empty array rather than null before any load; the group and
                // creation-data getters below have no such fallback and return null until loaded.
                return Array.Empty<InteractableData>();
            }

            return _loadedInteractables;
        }

        public InteractableGroup[] GetLoadedInteractableGroups()
        {
            return _loadedInteractableGroups;
        }
        
        public InteractableCreateData[] GetLoadedCreationData()
        {
            return _loadedCreationData;
        }

        /// <summary>
        /// Linear scan that returns the first match. With no match it returns
        /// default(InteractableData), and callers here test the result with IsValid(). The foreach
        /// needs _loadedInteractables to be non-null, so interactables must be loaded first.
        /// </summary>
        public InteractableData GetInteractableByIdentifier(string interactableIdentifier)
        {
            foreach (InteractableData data in _loadedInteractables)
            {
                if(data.interactableIdentifier == interactableIdentifier)
                {
                    return data;
                }
            }

            return default(InteractableData);
        }

        /// <summary>
        /// Collects each distinct interactable named as a parent or a child in the relations,
        /// keeping only those that are valid and have parameters. The HashSet removes duplicates,
        /// so an interactable used in three relations appears once, and the output order follows
        /// the set, not the input.
        /// </summary>
        public InteractableData[] GetInteractablesForRelation(RelationCreationData[] creationData)
        {
            // An empty array returns at once; the Length check needs a non-null array.
            if(creationData.Length == 0)
            {
                return Array.Empty<InteractableData>();
            }

            var interactables = new System.Collections.Generic.HashSet<InteractableData>();
            foreach (var relation in creationData)
            {
                var parent = GetInteractableByIdentifier(relation.parentIdentifier);
                if (parent.IsValid() && parent.HasParameters())
                {
                    interactables.Add(parent);
                }
                var child = GetInteractableByIdentifier(relation.childIdentifier);
                if (child.IsValid() && child.HasParameters())
                {
                    interactables.Add(child);
                }
            }
            return interactables.ToArray();
        }
        
        /// <summary>
        /// Returns true at the first relation that ties the identifier to another loaded, valid
        /// interactable; the identifier itself is never looked up. Example: for relation parent
        /// "A", child "B", asking about "A" returns true only if "B" is loaded; otherwise the scan
        /// continues. Because of the else-if, a relation whose parent and child both equal the
        /// identifier only checks the child side.
        /// </summary>
        public bool ContainsRelationsWithOtherInteractables(string interactableIdentifier, RelationCreationData[] creationData)
        {
            foreach(var relation in creationData)
            {
                if(relation.parentIdentifier == interactableIdentifier)
                {
                    var child = GetInteractableByIdentifier(relation.childIdentifier);
                    if(child.IsValid())
                    {
                        return true;
                    }
                }
                else if(relation.childIdentifier == interactableIdentifier)
                {
                    var parent = GetInteractableByIdentifier(relation.parentIdentifier);
                    if(parent.IsValid())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Starts the coroutine on this component and returns at once; results arrive later through
        /// the optional callback.
        /// </summary>
        public void DownloadInteractables(UserInOrganization user, Action<DataRequestResult<InteractableData[]>> callback = null)
        {
            StartCoroutine(DownloadRoutine(user, callback));
        }
        
        public void DownloadGroups(UserInOrganization user, Action<DataRequestResult<InteractableGroup[]>> callback = null)
        {
            StartCoroutine(DownloadGroupsRoutine(user, callback));
        }

        public void DownloadCreateData(UserInOrganization user, Action<DataRequestResult<InteractableCreateData[]>> callback = null)
        {
            StartCoroutine(DownloadCreateDataRoutine(user, callback));
        }

        /// <summary>
        /// Reports an error and stops when the cache file is absent or its text is null or empty;
        /// otherwise it parses the text and replaces the loaded list.
        /// </summary>
        public void LoadInteractableListFromFileCache(UserInOrganization user, Action<DataRequestResult<InteractableData[]>> callback)
        {
            var cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();
            if (!cacheSystem.FileExists(user, CACHE_FILE_NAME))
            {
                Debug.Log("[InteractableSystem] No interactable list in cache");
                callback?.Invoke(DataRequestResult<InteractableData[]>.CreateError("No interactable list in cache"));
                return;
            }

            var path = cacheSystem.GetCachePathForUser(user, CACHE_FILE_NAME);
            var interactableListJson = cacheSystem.ReadTextFromCache(path);

            if (string.IsNullOrEmpty(interactableListJson))
            {
                Debug.LogError("[InteractableSystem] Failed to read interactable list from cache.");
                callback?.Invoke(DataRequestResult<InteractableData[]>.CreateError("Failed to read interactable list from cache"));   
                return;
            }
            
            Debug.Log("[InteractableSystem] Successfully read cached interactable list");
            _cachedInteractablesJson = interactableListJson;
            LoadInteractableListFromJson(_cachedInteractablesJson, callback);
        }

        /// <summary>
        /// Same flow as the synchronous version, except the file read is awaited, so the callback
        /// runs on the continuation after the read finishes.
        /// </summary>
        public async Task LoadInteractableListFromFileCacheAsync(UserInOrganization user, Action<DataRequestResult<InteractableData[]>> callback)
        {
            var cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();
            if (!cacheSystem.FileExists(user, CACHE_FILE_NAME))
            {
                Debug.Log("[InteractableSystem] No interactable list in cache");
                callback?.Invoke(DataRequestResult<InteractableData[]>.CreateError("No interactable list in cache"));
                return;
            }

            var path = cacheSystem.GetCachePathForUser(user, CACHE_FILE_NAME);
            var interactableListJson = await cacheSystem.ReadTextFromCacheAsync(path);

            if (string.IsNullOrEmpty(interactableListJson))
            {
                Debug.LogError("[InteractableSystem] Failed to read interactable list from cache.");
                callback?.Invoke(DataRequestResult<InteractableData[]>.CreateError("Failed to read interactable list from cache"));   
                return;
            }
            
            Debug.Log("[InteractableSystem] Successfully read cached interactable list");
            _cachedInteractablesJson = interactableListJson;
            LoadInteractableListFromJson(_cachedInteractablesJson, callback);
        }

        /// <summary>
        /// Writes the text from the last download to the user's cache file, then parses it again
        /// into the loaded list without a callback. It depends on a successful DownloadRoutine
        /// having set _downloadedInteractableJson beforehand.
        /// </summary>
        public void LoadAndSaveInteractableDataFromDownloadedJson(UserInOrganization user)
        {
            var cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();
            cacheSystem.StoreTextToCache(user, _downloadedInteractableJson, CACHE_FILE_NAME, true);

            LoadInteractableListFromJson(_downloadedInteractableJson);
        }

        /// <summary>
        /// A download does not touch the cache; saving is the separate call above. On failure the
        /// error goes to the callback and the loaded list keeps its earlier contents.
        /// </summary>
        public IEnumerator DownloadRoutine(UserInOrganization user, Action<DataRequestResult<InteractableData[]>> callback = null)
        {
            // The using block disposes the request after the yield has resumed and the response
            // has been handled.
            using (UnityWebRequest request = AzureFunctionsRequest.Get(user, "GetInteractableList"))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("[InteractableSystem] Failed retrieving interactable list: " + request.error);
                    callback?.Invoke(DataRequestResult<InteractableData[]>.CreateError(request.error));
                    yield break;
                }

                Debug.Log("[InteractableSystem] Successfully downloaded interactable list");
                // The response body is decrypted before parsing, and the text is kept for a later
                // cache write.
                _downloadedInteractableJson = EncryptionUtility.DecryptString(request.downloadHandler.text);
                LoadInteractableListFromJson(_downloadedInteractableJson, callback);
            }
        }

        /// <summary>
        /// Same request pattern as DownloadRoutine for groups; the decrypted text is parsed but not
        /// kept or cached.
        /// </summary>
        public IEnumerator DownloadGroupsRoutine(UserInOrganization user, Action<DataRequestResult<InteractableGroup[]>> callback = null)
        {
            using (UnityWebRequest request = AzureFunctionsRequest.Get(user, "GetInteractableGroupList"))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("[InteractableSystem] Failed retrieving interactable group list: " + request.error);
                    callback?.Invoke(DataRequestResult<InteractableGroup[]>.CreateError(request.error));
                    yield break;
                }

                Debug.Log("[InteractableSystem] Successfully downloaded interactable group list");
                var interactableGroupJson = EncryptionUtility.DecryptString(request.downloadHandler.text);
                LoadInteractableGroupListFromJson(interactableGroupJson, callback);
            }
        }

        /// <summary>
        /// Same request pattern for creation data; on failure the earlier _loadedCreationData stays
        /// in place.
        /// </summary>
        public IEnumerator DownloadCreateDataRoutine(UserInOrganization user, Action<DataRequestResult<InteractableCreateData[]>> callback = null)
        {
            using (UnityWebRequest request = AzureFunctionsRequest.Get(user, "GetInteractableCreateDataList"))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("[InteractableSystem] Failed retrieving interactable creation data: " + request.error);
                    callback?.Invoke(DataRequestResult<InteractableCreateData[]>.CreateError(request.error));
                    yield break;
                }

                Debug.Log("[InteractableSystem] Successfully downloaded interactable creation data");
                var interactableCreationDataJson = EncryptionUtility.DecryptString(request.downloadHandler.text);
                LoadInteractableCreationDataFromJson(interactableCreationDataJson, callback);
            }
        }

        /// <summary>
        /// The parsed array is stored and reported as success with no check on its length. The
        /// callback receives the same array reference that is stored in the field.
        /// </summary>
        private void LoadInteractableListFromJson(string interactableListJson, Action<DataRequestResult<InteractableData[]>> callback = null)
        {
            var interactableData = ScenarioJsonUtility.GetInteractableListFromJson(interactableListJson);
            _loadedInteractables = interactableData;
            callback?.Invoke(DataRequestResult<InteractableData[]>.CreateSuccess(interactableData));
        }

        /// <summary>
        /// Replaces the stored groups and passes the same array to the callback.
        /// </summary>
        private void LoadInteractableGroupListFromJson(string interactableGroupListJson, Action<DataRequestResult<InteractableGroup[]>> callback = null)
        {
            var groups = ScenarioJsonUtility.GetInteractableGroupsFromJson(interactableGroupListJson);
            _loadedInteractableGroups = groups;
            callback?.Invoke(DataRequestResult<InteractableGroup[]>.CreateSuccess(groups));
        }

        /// <summary>
        /// Replaces the stored creation data and passes the same array to the callback.
        /// </summary>
        private void LoadInteractableCreationDataFromJson(string interactableCreationDataJson, Action<DataRequestResult<InteractableCreateData[]>> callback = null)
        {
            var interactableCreateData = ScenarioJsonUtility.GetInteractableCreateDataFromJson(interactableCreationDataJson);
            _loadedCreationData = interactableCreateData;
            callback?.Invoke(DataRequestResult<InteractableCreateData[]>.CreateSuccess(interactableCreateData));
        }
    }
}
