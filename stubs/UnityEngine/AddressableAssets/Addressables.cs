// Stand-in for Unity Addressables: JSON catalogs and bundles fetched over HTTP into a local cache, download sizes, updates, and assets or scenes the host registers under keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// Imitates Unity Addressables from state the host sets up. Catalogs are a small JSON of bundle
    /// sizes and keys rather than Unity's content catalog format; they are fetched through
    /// UnityWebRequest and fall back to a cached copy. Bundles are downloaded whole into one cache
    /// folder per locator, and assets come from RegisterAsset rather than from the bundles. Scene
    /// loads go through SceneManager once their bundles are cached, and their progress is polled
    /// frame by frame through EngineLoop.Post. EngineLoop.Resetting clears the locators, the assets
    /// and the request hook.
    /// </summary>
    public enum MergeMode { None, UseFirst, Union, Intersection }

    public static class Addressables
    {
        private static readonly List<IResourceLocator> s_Locators = new List<IResourceLocator>();
        private static readonly Dictionary<object, Object> s_Assets = new Dictionary<object, Object>();

        static Addressables() => EngineLoop.Resetting += () =>
        {
            s_Locators.Clear();
            s_Assets.Clear();
            WebRequestOverride = null;
        };

        public static Action<UnityWebRequest> WebRequestOverride { get; set; }

        public static IEnumerable<IResourceLocator> ResourceLocators => s_Locators.ToArray();

        /// <summary>Where downloaded catalogs and bundles are kept.</summary>
        internal static string CachePath => Caching.currentCacheForWriting.path;

        /// <summary>Makes an asset loadable under a key (host side: what the content bundles would hold).</summary>
        public static void RegisterAsset(object key, Object asset) => s_Assets[key] = asset;

        public static void RemoveResourceLocator(IResourceLocator locator) => s_Locators.Remove(locator);

        /// <summary>Loads a catalog from its URL and keeps a copy in the cache; when the URL cannot be reached, the cached copy is used.</summary>
        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath)
        {
            var op = new AsyncOp();
            string cachedCopy = Path.Combine(CachePath, "catalog_" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(catalogPath)))[..16] + ".json");

            void Add(string text)
            {
                ResourceLocationMap map = ResourceLocationMap.Parse(catalogPath, text);
                s_Locators.RemoveAll(l => l.LocatorId == map.LocatorId);
                s_Locators.Add(map);
                op.Succeed(map);
            }

            Fetch(catalogPath, text =>
            {
                Directory.CreateDirectory(CachePath);
                File.WriteAllText(cachedCopy, text);
                Add(text);
            }, error =>
            {
                if (File.Exists(cachedCopy)) Add(File.ReadAllText(cachedCopy));
                else op.Fail(error);
            });
            return new AsyncOperationHandle<IResourceLocator>(op);
        }

        /// <summary>The ids of loaded remote catalogs whose remote text changed.</summary>
        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates(bool autoReleaseHandle = true)
        {
            var op = new AsyncOp();
            ResourceLocationMap[] remote = s_Locators.OfType<ResourceLocationMap>().ToArray();
            var changed = new List<string>();
            int pending = remote.Length;
            if (pending == 0) op.Succeed(changed);
            foreach (ResourceLocationMap map in remote)
            {
                // Compares the whole remote catalog text with the loaded copy, where Addressables
                // compares the catalog's separate hash file.
                Fetch(map.m_CatalogPath, text =>
                {
                    if (text != map.m_Text) changed.Add(map.LocatorId);
                    if (--pending == 0) op.Succeed(changed);
                }, op.Fail);
            }

            return new AsyncOperationHandle<List<string>>(op);
        }

        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs, bool autoReleaseHandle = true)
        {
            // autoReleaseHandle is ignored in this stub, as it is in CheckForCatalogUpdates,
            // whereas Addressables releases the handle once it completes when the flag is true.
            var op = new AsyncOp();
            string[] paths = s_Locators.OfType<ResourceLocationMap>().Where(m => catalogs.Contains(m.LocatorId)).Select(m => m.m_CatalogPath).ToArray();
            var updated = new List<IResourceLocator>();
            if (paths.Length == 0) op.Succeed(updated);
            foreach (string path in paths)
            {
                LoadContentCatalogAsync(path).Completed += handle =>
                {
                    if (handle.Status == AsyncOperationStatus.Failed) op.Fail(handle.OperationException.Message);
                    else updated.Add(handle.Result);
                    if (!op.IsDone && updated.Count == paths.Length) op.Succeed(updated);
                };
            }

            return new AsyncOperationHandle<List<IResourceLocator>>(op);
        }

        /// <summary>Bytes of the bundles behind the keys that are not in the cache yet.</summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(IEnumerable keys)
        {
            var op = new AsyncOp();
            op.Succeed(BundlesOf(keys).Where(b => !File.Exists(b.cachePath)).Sum(b => b.size));
            return new AsyncOperationHandle<long>(op);
        }

        /// <summary>Downloads the missing bundles behind the keys into the cache, reporting bytes as they arrive.</summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(IEnumerable keys, MergeMode mode, bool autoReleaseHandle = false)
        {
            // The merge mode and autoReleaseHandle are ignored here, unlike Addressables, which
            // combines the keys' locations by mode and can release the handle itself; bundles are
            // fetched one after another, and DownloadedBytes grows only when a whole bundle has
            // arrived.
            var op = new AsyncOp();
            var missing = new Queue<(string url, string cachePath, long size)>(BundlesOf(keys).Where(b => !File.Exists(b.cachePath)));
            op.Download.TotalBytes = missing.Sum(b => b.size);

            void Next()
            {
                if (missing.Count == 0)
                {
                    op.Succeed(null);
                    return;
                }

                (string url, string cachePath, long size) bundle = missing.Dequeue();
                Fetch(bundle.url, request =>
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(bundle.cachePath));
                    File.WriteAllBytes(bundle.cachePath, request.downloadHandler.data);
                    op.Download.DownloadedBytes += bundle.size;
                    Next();
                }, op.Fail);
            }

            Next();
            return new AsyncOperationHandle(op);
        }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            var op = new AsyncOp();
            if (s_Assets.TryGetValue(key, out Object asset) && asset is T) op.Succeed(asset);
            else op.Fail($"No asset of type {typeof(T).Name} under the key '{key}'.");
            return new AsyncOperationHandle<T>(op);
        }

        /// <summary>Loads the scene registered under the key, once its bundle is cached.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single)
        {
            var op = new AsyncOp();
            if (BundlesOf(new[] { key }).Any(b => !File.Exists(b.cachePath)) || !s_Locators.Any(l => l.Keys.Contains(key)))
            {
                op.Fail($"The scene '{key}' is not downloaded.");
                return new AsyncOperationHandle<SceneInstance>(op);
            }

            AsyncOperation loading = SceneManager.LoadSceneAsync(key.ToString(), loadMode);
            EngineLoop.Post(() => Track(loading, op));
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        private static void Track(AsyncOperation loading, AsyncOp op)
        {
            op.Download.TotalBytes = 100;
            op.Download.DownloadedBytes = (long)(loading.progress * 100);
            if (loading.isDone) op.Succeed(new SceneInstance(SceneManager.GetSceneAt(SceneManager.sceneCount - 1)));
            else EngineLoop.Post(() => Track(loading, op));
        }

        /// <summary>The progress of a scene load from 0 to 1.</summary>
        public static float GetPercentComplete(AsyncOperationHandle<SceneInstance> handle) => handle.IsDone ? 1f : handle.m_Op.Download.Percent;

        private static IEnumerable<(string url, string cachePath, long size)> BundlesOf(IEnumerable keys)
        {
            HashSet<object> wanted = keys.Cast<object>().ToHashSet();
            return s_Locators.OfType<ResourceLocationMap>()
                .SelectMany(m => m.m_Bundles.Where(b => b.Value.keys.Any(wanted.Contains))
                    .Select(b => (m.m_BaseUrl + b.Key, Path.Combine(CachePath, m.LocatorId, b.Key), b.Value.size)))
                .Distinct();
        }

        private static void Fetch(string path, Action<string> onText, Action<string> onError)
            => Fetch(path, request => onText(request.downloadHandler.text), onError);

        private static void Fetch(string url, Action<UnityWebRequest> onDone, Action<string> onError)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            WebRequestOverride?.Invoke(request);
            request.SendWebRequest().completed += _ =>
            {
                if (request.result == UnityWebRequest.Result.Success) onDone(request);
                else onError(request.error);
            };
        }
    }

    /// <summary>The cache the engine writes downloaded bundles to.</summary>
    public static class Caching
    {
        public static Cache currentCacheForWriting => new Cache { path = Path.Combine(Application.persistentDataPath, "AddressablesCache") };
    }

    public struct Cache
    {
        public string path;
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }

        IEnumerable<object> Keys { get; }
    }

    /// <summary>A loaded catalog: {"locatorId": "...", "bundles": {"name.bundle": {"size": bytes, "keys": ["key", ...]}}}; bundles sit beside it.</summary>
    public class ResourceLocationMap : IResourceLocator
    {
        internal string m_CatalogPath;
        internal string m_BaseUrl;
        internal string m_Text;
        internal Dictionary<string, (long size, string[] keys)> m_Bundles;

        public string LocatorId { get; private set; }

        public IEnumerable<object> Keys => m_Bundles.Values.SelectMany(b => b.keys).Distinct().ToArray();

        internal static ResourceLocationMap Parse(string catalogPath, string text)
        {
            JObject json = JObject.Parse(text);
            return new ResourceLocationMap
            {
                m_CatalogPath = catalogPath,
                m_BaseUrl = catalogPath.Substring(0, catalogPath.LastIndexOf('/') + 1),
                m_Text = text,
                LocatorId = (string)json["locatorId"],
                m_Bundles = ((JObject)json["bundles"]).Properties().ToDictionary(p => p.Name, p => ((long)p.Value["size"], p.Value["keys"].ToObject<string[]>())),
            };
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public SceneInstance(Scene scene) => Scene = scene;

        public Scene Scene { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
    }
}
