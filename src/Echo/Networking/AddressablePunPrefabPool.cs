using Photon.Pun;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Echo.Networking
{
    public class AddressablePunPrefabPool : IPunPrefabPool
    {
        public static GameObject GetLoadedPrefabAsset(string prefabId)
        {
            // Blocks the calling thread until the asset loads; a failed load yields null.
            if (Addressables.LoadAssetAsync<GameObject>(prefabId).WaitForCompletion() is GameObject loadedPrefab) {
                return loadedPrefab;
            }
            
            return null;
        }
        
        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            GameObject loadedPrefab = GetLoadedPrefabAsset(prefabId);
            // A failed load leaves no prefab to clone, so no instance is made.
            if (loadedPrefab == null) {
                return null;
            }

            bool prefabActiveSelf = loadedPrefab.activeSelf;
            // The prefab asset is deactivated while cloning so the instance is created inactive
            // and its Awake/OnEnable do not run before PUN sets it up.
            if (prefabActiveSelf) {
                loadedPrefab.SetActive(false);
            }

            GameObject instance = Object.Instantiate(loadedPrefab, position, rotation);
            
            // restore active state of prefab asset
            if (prefabActiveSelf) {
                // The asset is shared, so its active flag must be restored or later loads of it
                // would start inactive.
                loadedPrefab.SetActive(true);
            }
            return instance;
        }

        public void Destroy(GameObject gameObject)
        {
            Object.Destroy(gameObject);
        }
    }
}
