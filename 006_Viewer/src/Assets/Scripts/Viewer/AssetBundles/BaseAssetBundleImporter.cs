/*
 * Loads an asset bundle from a local file through UnityWebRequest and extracts one GameObject from
 * it. ImportAssetBundleAsync checks the path, and LoadAssetBundleAsync fetches the bundle with a
 * version number. ProccessAssetBundleAsync then picks the asset by name, falling back to the
 * bundle's first prefab. Failures caught by these checks are logged and give null. The caching
 * subclass reuses the two protected steps.
 */
using CalraTo.PoolingSystemNS.Utils;
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace CalraTo.Viewer.AssetBundles
{
    public class BaseAssetBundleImporter : IAssetBundleImporter
    {
        /// <summary>
        /// When true, progress messages are logged as well as errors.
        /// </summary>
        private static bool DEBUG = true;
        protected static string DEBUG_PREFIX = "[AssetBundleImporter]";
        /// <summary>
        /// Import unity3d asset bundle from a local file
        /// </summary>
        /// <param name="assetBundleName">AssetBundle name / Prefab name</param>
        public virtual async Task<GameObject> ImportAssetBundleAsync(string path, string assetBundleName, uint version)
        {
            if (File.Exists(path))
            {
                AssetBundle loadedAssetBundle = await this.LoadAssetBundleAsync(path, version);
                return await this.ProccessAssetBundleAsync(loadedAssetBundle, assetBundleName);
            }
            else
            {
                Debug.LogError($"{DEBUG_PREFIX}: Failed to load asset bundle (Asset not exists: {path}).");
            }

            return null;
        }


        protected virtual async Task<GameObject> ProccessAssetBundleAsync(AssetBundle loadedAssetBundle, string assetBundleName)
        {
            if (loadedAssetBundle == null)
            {
                if (DEBUG)
                {
                    Debug.Log($"{DEBUG_PREFIX}: Failed to load AssetBundle!");
                }

                return null;
            }
            // With no name given, the first asset path ending in ".prefab" is used; a bundle with
            // no prefab leaves the name null and ends in the unload branch.
            if (string.IsNullOrEmpty(assetBundleName))
            {
                var assetNames = loadedAssetBundle.GetAllAssetNames();
                assetBundleName = assetNames.FirstOrDefault(x => x.EndsWith(".prefab"));
            }
            if (!string.IsNullOrEmpty(assetBundleName))
            {
                if (DEBUG)
                {
                    Debug.Log($"{DEBUG_PREFIX}: Loading asset bundle with name {assetBundleName}.");
                }
                GameObject go = await loadedAssetBundle.LoadAssetAsync<GameObject>(assetBundleName) as GameObject;
                // If the requested name loads nothing, the first prefab in the bundle is loaded
                // instead and an error records the swap; the bundle stays loaded even if this
                // second attempt also returns null.
                if (go == null)
                {
                    string requestedAssetBundleName = assetBundleName;
                    var assetNames = loadedAssetBundle.GetAllAssetNames();
                    assetBundleName = assetNames.FirstOrDefault(x => x.EndsWith(".prefab"));
                    if (!string.IsNullOrEmpty(assetBundleName))
                    {
                        Debug.LogError("Can not load asset bundle (name: " + requestedAssetBundleName + "), loading asset: " + assetBundleName);
                        go = await loadedAssetBundle.LoadAssetAsync<GameObject>(assetBundleName) as GameObject;
                    }
                }
                if (go == null)
                {
                    Debug.LogError("Can not load asset bundle (name: " + assetBundleName + ")");
                    return null;
                }
                if (DEBUG)
                {
                    Debug.Log($"{DEBUG_PREFIX}: Asset bundle loaded ({go.name}).");
                }

                return go;
            }
            else
            {
                Debug.LogError($"{DEBUG_PREFIX}: Failed to load asset bundle (assetBundleName is empty.)");
                // Unload(true) also destroys any objects already loaded from this bundle; a throw
                // here is only logged.
                try
                {
                    loadedAssetBundle.Unload(true);
                }
                catch
                {
                    Debug.LogError($"Cant unload asset bundle ({loadedAssetBundle.name}).");
                }
                return null;
            }
        }

        protected virtual async Task<AssetBundle> LoadAssetBundleAsync(string path, uint version)
        {
            string uri = "file://" + path;

            if (!File.Exists(path))
            {
                Debug.LogError("Asset bundle not exsists: " + path);
                return null;
            }

            using UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle(uri, version, 0);

            // The using declaration disposes the request at method exit, after GetContent has read
            // it. The version lets Unity's bundle cache tell versions apart, and CRC 0 skips the
            // checksum test.
            await uwr.SendWebRequest();

            // GetContent throws when no bundle could be made from the response; any such exception
            // is logged and gives null.
            try
            {
                return DownloadHandlerAssetBundle.GetContent(uwr);
            }
            catch (Exception)
            {
                Debug.LogError("Asset bundle already loaded (uri: " + path + ").");
                return null;
            }
        }

        /// <summary>
        /// This class keeps no record of loaded bundles, so there is nothing to unload here; the
        /// caching subclass overrides this method.
        /// </summary>
        public virtual Task UnloadAllAssetBundles()
        {
            return null;
        }
    }
}
