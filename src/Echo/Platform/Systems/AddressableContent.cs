/*
 * Starts Unity Addressables operations and hooks each one's Completed event to the caller's
 * callback. The callback gets a request result that holds the operation's result, or its exception
 * message when the status is not Succeeded. Catalogs that load successfully are remembered by path
 * in LoadedCatalogs, which IsContentCatalogLoaded checks. Catalogs feed both the download-size and
 * the download calls: the list overloads flatten the keys of all given catalogs into one key
 * sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Echo.Shared.Api;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Echo.Platform.Systems
{
    /// <summary>
    /// The project's calls into Unity Addressables, with their results as request results.
    /// </summary>
    public static class AddressableContent
    {
        /// <summary>
        /// Entries are written only after a successful catalog load. The same path overwrites its
        /// earlier locator, and no code here removes an entry.
        /// </summary>
        private static readonly Dictionary<string, IResourceLocator> LoadedCatalogs = new();

        public static bool IsContentCatalogLoaded(string catalogPath)
        {
            // A path counts as loaded only if it is remembered here and its locator's id is still
            // among Addressables.ResourceLocators. A catalog that Addressables no longer lists
            // therefore returns false.
            return LoadedCatalogs.TryGetValue(catalogPath, out IResourceLocator locator) && Addressables.ResourceLocators.Any(loaded => loaded.LocatorId == locator.LocatorId);
        }

        public static void DownloadContentCatalog(string catalogPath, Action<DataRequestResult<IResourceLocator>> callback)
        {
            Addressables.LoadContentCatalogAsync(catalogPath).Completed += handle =>
            {
                if (handle.Status != AsyncOperationStatus.Succeeded)
                {
                    // On failure the callback gets the exception message and LoadedCatalogs is
                    // left as it was.
                    callback(DataRequestResult<IResourceLocator>.CreateError(handle.OperationException.Message));
                    return;
                }
                LoadedCatalogs[catalogPath] = handle.Result;
                callback(DataRequestResult<IResourceLocator>.CreateSuccess(handle.Result));
            };
        }

        /// <summary>
        /// Addressables falls back on the cached copy of the catalog when its URL cannot be reached.
        /// </summary>
        public static void LoadContentCatalog(string catalogPath, Action<DataRequestResult<IResourceLocator>> callback)
        {
            // Loading and downloading run the same Addressables call.
            DownloadContentCatalog(catalogPath, callback);
        }

        public static bool CacheExists()
        {
            string cachePath = Caching.currentCacheForWriting.path;
            // True only when the writing cache folder exists and holds at least one file or
            // folder. An existing but empty folder returns false.
            return Directory.Exists(cachePath) && Directory.EnumerateFileSystemEntries(cachePath).Any();
        }

        /// <summary>
        /// Whether everything the catalog holds is downloaded.
        /// </summary>
        public static bool CacheExists(ResourceLocationMap catalog)
        {
            // WaitForCompletion blocks the calling thread until the size is known. Zero bytes left
            // to fetch means the content is cached.
            return Addressables.GetDownloadSizeAsync(catalog.Keys).WaitForCompletion() == 0;
        }

        public static void GetDownloadSize(IList<IResourceLocator> catalogs, Action<DataRequestResult<long?>> callback)
        {
            // Keys from every catalog are passed as one sequence, so one size covers them all.
            GetDownloadSize(catalogs.SelectMany(catalog => catalog.Keys), callback);
        }

        /// <summary>
        /// The size in bytes, or null when there is nothing to download.
        /// </summary>
        public static void GetDownloadSize(IEnumerable keys, Action<DataRequestResult<long?>> callback)
        {
            Addressables.GetDownloadSizeAsync(keys).Completed += handle =>
            {
                if (handle.Status != AsyncOperationStatus.Succeeded)
                {
                    callback(DataRequestResult<long?>.CreateError(handle.OperationException.Message));
                    return;
                }
                // For example, a result of 0 gives success with null, and 2048 gives success with
                // 2048. Callers check for null rather than for zero.
                callback(DataRequestResult<long?>.CreateSuccess(handle.Result > 0 ? handle.Result : null));
            };
        }

        public static AsyncOperationHandle DownloadContent(IList<IResourceLocator> catalogs, Action<RequestResult> callback)
        {
            return DownloadContent(catalogs.SelectMany(catalog => catalog.Keys), callback);
        }

        public static AsyncOperationHandle DownloadContent(IEnumerable keys, Action<RequestResult> callback)
        {
            // MergeMode.Union downloads the dependencies of any of the keys, not only of locations
            // that match all of them.
            AsyncOperationHandle handle = Addressables.DownloadDependenciesAsync(keys, MergeMode.Union);
            handle.Completed += done => callback(done.Status == AsyncOperationStatus.Succeeded
                ? RequestResult.CreateSuccess()
                : RequestResult.CreateError(done.OperationException.Message));
            // The handle is returned so the caller can follow the download's progress; the result
            // still arrives through the callback.
            return handle;
        }

        public static void GetUpdatedCatalogs(Action<DataRequestResult<string[]>> callback)
        {
            // On success the callback gets the ids of the catalogs that have updates. These are
            // the ids that DownloadUpdatedContentCatalogs expects.
            Addressables.CheckForCatalogUpdates().Completed += handle => callback(handle.Status == AsyncOperationStatus.Succeeded
                ? DataRequestResult<string[]>.CreateSuccess(handle.Result.ToArray())
                : DataRequestResult<string[]>.CreateError(handle.OperationException.Message));
        }

        public static void DownloadUpdatedContentCatalogs(string[] catalogIds, Action<DataRequestResult<IResourceLocator[]>> callback)
        {
            // On success the callback gets the locators of the updated catalogs. LoadedCatalogs is
            // not changed here.
            Addressables.UpdateCatalogs(catalogIds).Completed += handle => callback(handle.Status == AsyncOperationStatus.Succeeded
                ? DataRequestResult<IResourceLocator[]>.CreateSuccess(handle.Result.ToArray())
                : DataRequestResult<IResourceLocator[]>.CreateError(handle.OperationException.Message));
        }
    }
}
