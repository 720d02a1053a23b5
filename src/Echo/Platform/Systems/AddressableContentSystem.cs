/*
 * Keeps the Addressables catalogs this component has downloaded or loaded and runs content work on
 * them through AddressableContent. Fetching or loading a catalog adds its locator, size queries
 * and content downloads run against the held catalogs, an update replaces locators in place, and
 * logout removes them all from Addressables. Each callback-taking operation returns false without
 * invoking its callback when its precondition fails, and true once the asynchronous work has
 * started, with the outcome delivered later. Content downloads also report progress every frame
 * through a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Echo.Networking;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Echo.Platform.Systems
{
    // AddressableContentSystem handles loading, downloading and updating catalogs made with Unity's Addressables package
    // Once logged out the loaded catalogs will be cleared
    public class AddressableContentSystem : EchoSystem
    {
        /// <summary>
        /// True from the first successful download or load until ClearRuntimeCache empties the
        /// list.
        /// </summary>
        public bool HasLoadedCatalogs => _catalogs.Count > 0;
        
        /// <summary>
        /// Locators are appended only in success callbacks, replaced by DownloadUpdatedCatalogs and
        /// removed only by ClearRuntimeCache; most operations refuse to start while this is empty.
        /// </summary>
        readonly IList<IResourceLocator> _catalogs = new List<IResourceLocator>();



        void Awake()
        {
            // The override is a global Addressables setting, so every Addressables web request
            // goes through the transformer while this component exists.
            Addressables.WebRequestOverride = AddressableWebRequestTransformer.WebRequestOverrideFunc;
        }

        void Start()
        {
            AuthenticationSystem authenticationSystem = EchoApp.GetSharedSystem<AuthenticationSystem>(false);
            // Without an AuthenticationSystem the component still works, but catalogs are not
            // cleared on logout.
            if (authenticationSystem == null)
            {
                return;
            }

            authenticationSystem.LoggedOut += OnLoggedOut;
        }

        void OnDestroy()
        {
            // Resets the global override and unsubscribes so the logout event no longer holds a
            // handler on a destroyed component.
            Addressables.WebRequestOverride = null;
            AuthenticationSystem authenticationSystem = EchoApp.GetSharedSystem<AuthenticationSystem>(false);
            if (authenticationSystem != null)
            {
                authenticationSystem.LoggedOut -= OnLoggedOut;
            }
        }

        public IEnumerable GetLoadedCatalogKeys()
        {
            if (_catalogs.Count == 0)
            {
                return Enumerable.Empty<object>();
            }

            // SelectMany is lazy, so the keys reflect the held catalogs when enumerated, not when
            // called; a key present in several catalogs appears once for each.
            return _catalogs.SelectMany(catalog => catalog.Keys);
        }

        public bool DownloadContentCatalog(UserInOrganization user, Action<RequestResult> callback)
        {
            // Resolves the user's standard catalog location, then follows the path-based overload.
            string catalogPath = GetDefaultCatalogPath(user);
            return DownloadContentCatalog(catalogPath, callback);
        }


        public bool DownloadContentCatalog(string catalogPath, Action<RequestResult> callback)
        {
            // Fetching a catalog that is already loaded is refused, so calling twice with one path
            // never adds a duplicate locator.
            if (AddressableContent.IsContentCatalogLoaded(catalogPath))
            {
                Debug.LogWarning("Catalog already loaded");
                return false;
            }

            AddressableContent.DownloadContentCatalog(catalogPath, result =>
            {
                if (result.success)
                {
                    // The callback fires after the locator is stored, so HasLoadedCatalogs is
                    // already true inside it.
                    _catalogs.Add(result.data);

                    callback?.Invoke(RequestResult.CreateSuccess());
                }
                else
                {
                    Debug.LogWarning("Failed: " + result.error);

                    callback?.Invoke(RequestResult.CreateError(result.error));
                }
            });

            return true;
        }

        public bool LoadContentCatalog(UserInOrganization user, Action<RequestResult> callback)
        {
            string catalogPath = GetDefaultCatalogPath(user);
            return LoadContentCatalog(catalogPath, callback);
        }

        public bool LoadContentCatalog(string catalogPath, Action<RequestResult> callback)
        {
            // Loading relies on a cache from an earlier download; without one it returns false and
            // the callback never runs.
            if (!AddressableContent.CacheExists())
            {
                Debug.LogWarning("Cache does not exist");
                return false;
            }

            AddressableContent.LoadContentCatalog(catalogPath, result =>
            {
                if (result.success)
                {
                    _catalogs.Add(result.data);

                    Debug.Log(
                        $"Catalog loaded. Id: {result.data.LocatorId}, keys: {string.Join(", ", result.data.Keys)}");

                    callback?.Invoke(RequestResult.CreateSuccess());
                }
                else
                {
                    Debug.LogWarning("Failed: " + result.error);

                    callback?.Invoke(RequestResult.CreateError(result.error));
                }
            });

            return true;
        }

        /// <summary>
        /// Gets the total download size from all loaded catalogs (or null if nothing to download)
        /// </summary>
        public bool GetDownloadSize(Action<DataRequestResult<long?>> callback)
        {
            if (_catalogs.Count == 0)
            {
                Debug.LogWarning("Catalogs should be loaded before getting download size");
                return false;
            }

            // Queries sizes for every held catalog; the MB figure in the log is passed through
            // from AddressableContent unchanged.
            AddressableContent.GetDownloadSize(_catalogs, result =>
            {
                if (result.success)
                {
                    if (result.data != null)
                    {
                        Debug.Log($"Success: content ready ({result.data.Value} MB) ");
                    }
                    else
                    {
                        Debug.Log("Success: content loaded");
                    }

                    callback?.Invoke(DataRequestResult<long?>.CreateSuccess(result.data));
                }
                else
                {
                    Debug.Log("Failed: " + result.error);

                    callback?.Invoke(DataRequestResult<long?>.CreateError(result.error));
                }
            });

            return true;
        }

        /// <summary>
        /// Gets the total download size for the specified set of keys from all loaded catalogs (or null if nothing to download)
        /// </summary>
        public bool GetDownloadSize(IEnumerable keys, Action<DataRequestResult<long?>> callback)
        {
            // The check only guards on held catalogs; the size query itself receives just the
            // given keys.
            if (_catalogs.Count == 0)
            {
                Debug.LogWarning("Catalogs should be loaded before getting download size");
                return false;
            }

            AddressableContent.GetDownloadSize(keys, result =>
            {
                if (result.success)
                {
                    if (result.data != null)
                    {
                        Debug.Log($"Success: content ready ({result.data.Value} MB) ");
                    }
                    else
                    {
                        Debug.Log("Success: content loaded");
                    }

                    callback?.Invoke(DataRequestResult<long?>.CreateSuccess(result.data));
                }
                else
                {
                    Debug.Log("Failed: " + result.error);

                    callback?.Invoke(DataRequestResult<long?>.CreateError(result.error));
                }
            });

            return true;
        }

        public bool DownloadContent(Action<DownloadStatus> statusCallback, Action<RequestResult> resultCallback)
        {
            if (_catalogs.Count == 0)
            {
                Debug.LogWarning("Catalog should be loaded before downloading content");
                return false;
            }

            AsyncOperationHandle handle = AddressableContent.DownloadContent(_catalogs, result =>
            {
                Debug.Log(result.success ? "Content download was a success" : "Content download failed");
                resultCallback?.Invoke(result);
            });

            // The coroutine polls the handle each frame, so status reports stop the frame the
            // operation is done and completion arrives only through resultCallback.
            StartCoroutine(CallbackDownloadStatusRoutine(handle, statusCallback));

            return true;
        }

        public bool DownloadContent(IEnumerable keys, Action<DownloadStatus> statusCallback,
            Action<RequestResult> resultCallback)
        {
            if (_catalogs.Count == 0)
            {
                Debug.LogWarning("Catalog should be loaded before downloading content");
                return false;
            }

            // As with the key-based size query, only the keys are passed; held catalogs are
            // required but not sent.
            AsyncOperationHandle handle = AddressableContent.DownloadContent(keys, result =>
            {
                Debug.Log(result.success ? "Content download was a success" : "Content download failed");
                resultCallback?.Invoke(result);
            });

            StartCoroutine(CallbackDownloadStatusRoutine(handle, statusCallback));

            return true;
        }

        public bool GetUpdatedCatalogs(Action<DataRequestResult<string[]>> callback)
        {
            if (_catalogs.Count == 0)
            {
                Debug.LogWarning("Catalog should be loaded before checking for updates");
                return false;
            }

            // No catalogs are passed here; the empty check only requires something to have been
            // loaded first.
            AddressableContent.GetUpdatedCatalogs(result =>
            {
                if (result.success)
                {
                    if (result.data.Length > 0)
                    {
                        Debug.Log($"Found {result.data.Length} updated catalogs");
                    }

                    callback?.Invoke(DataRequestResult<string[]>.CreateSuccess(result.data));
                }
                else
                {
                    Debug.LogError("Retrieval of updated catalogs failed: " + result.error);

                    callback?.Invoke(DataRequestResult<string[]>.CreateError(result.error));
                }
            });

            return true;
        }

        public bool DownloadUpdatedCatalogs(string[] catalogPaths, Action<RequestResult> callback)
        {
            if (_catalogs.Count == 0)
            {
                Debug.LogWarning("Catalog should be loaded before updating");
                return false;
            }

            AddressableContent.DownloadUpdatedContentCatalogs(catalogPaths, result =>
            {
                if (result.success)
                {
                    // Matches by LocatorId: with A and B held and an update returning B2 with B's
                    // id, the list becomes A and B2. Returned catalogs with no match are not
                    // added.
                    for (int i = 0; i < _catalogs.Count; i++)
                    {
                        string locatorId = _catalogs[i].LocatorId;
                        int updatedCatalogIndex =
                            Array.FindIndex(result.data, catalog => catalog.LocatorId == locatorId);
                        if (updatedCatalogIndex != -1)
                        {
                            _catalogs[i] = result.data[updatedCatalogIndex];
                        }
                    }

                    Debug.Log(
                        $"Download of updated catalogs was a success. Updated {_catalogs.Count} catalogs");

                    callback?.Invoke(RequestResult.CreateSuccess());
                }
                else
                {
                    Debug.LogError("Download of updated catalogs failed: " + result.error);

                    callback?.Invoke(RequestResult.CreateError(result.error));
                }
            });
            return true;
        }

        public bool CacheExistsForLoadedCatalogs()
        {
            if (_catalogs.Count == 0)
            {
                return false;
            }

            foreach (IResourceLocator catalog in _catalogs)
            {
                // The cast requires every held locator to be a ResourceLocationMap, otherwise it
                // throws. The result is false as soon as one catalog lacks a cache, and for an
                // empty list.
                if (!AddressableContent.CacheExists((ResourceLocationMap)catalog))
                {
                    return false;
                }
            }

            return true;
        }

        // Removes all loaded catalogs from the runtime cache
        public void ClearRuntimeCache()
        {
            // Walks backwards so RemoveAt never shifts an entry that is still to be visited; each
            // locator leaves Addressables before it leaves the list.
            for (int i = _catalogs.Count - 1; i >= 0; i--)
            {
                Addressables.RemoveResourceLocator(_catalogs[i]);
                _catalogs.RemoveAt(i);
            }
        }

        public static string GetDefaultCatalogPath(UserInOrganization user)
        {
            // Non-public storage uses the user's own storage name; public storage picks the shared
            // individual or team name, and falls back to the user's storage with a warning.
            if (!user.UsesPublicStorage())
            {
                return GetCatalogPath(user.blob_storage_url, user.storage);
            }

            if (user.HasIndividualAccount())
            {
                string storageNameForIndividualUser = ContentSystem.GetDefaultStorageNameForIndividualUser();
                return GetCatalogPath(user.blob_storage_url, storageNameForIndividualUser);
            }

            if (user.HasTeamAccount())
            {
                string storageNameForTeamUser = ContentSystem.GetDefaultStorageNameForTeamUser();
                return GetCatalogPath(user.blob_storage_url, storageNameForTeamUser);
            }

            Debug.LogWarning(
                $"organization name '{user.organization}' is part of public storage but does not follow individual/team naming convention. Using organization storage.");
            return GetCatalogPath(user.blob_storage_url, user.storage);
        }

        IEnumerator CallbackDownloadStatusRoutine(AsyncOperationHandle operation,
            Action<DownloadStatus> callback)
        {
            // Runs once per frame until the handle completes, passing the current status to the
            // callback each time.
            while (!operation.IsDone)
            {
                DownloadStatus downloadStatus = operation.GetDownloadStatus();
                callback?.Invoke(downloadStatus);
                yield return null;
            }
        }

        void OnLoggedOut()
        {
            // Logging out drops all catalogs so the next user starts with none loaded.
            ClearRuntimeCache();
        }

        static string GetCatalogPath(string storageUrl, string storageName)
        {
            // For storage URL U and name S this yields U/S/standalonewindows64/catalog.json, with
            // the platform folder fixed; a URL ending in a slash gives a doubled slash.
            var sb = new System.Text.StringBuilder();
            sb.Append(storageUrl + "/");
            sb.Append(storageName + "/");
            sb.Append("standalonewindows64/");
            sb.Append("catalog.json");
            return sb.ToString();
        }
    }
}
