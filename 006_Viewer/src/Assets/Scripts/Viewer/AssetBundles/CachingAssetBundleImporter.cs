/*
 * Keeps each loaded asset bundle keyed by file path, along with the version it was loaded for, so
 * repeated imports of one path skip reloading. A matching version reprocesses the cached bundle. A
 * different version unloads and forgets it, then imports again, which reaches the load-and-cache
 * path. UnloadAllAssetBundles empties the cache.
 */
using CalraTo.PoolingSystemNS.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.Viewer.AssetBundles
{
    public class CachingAssetBundleImporter : BaseAssetBundleImporter
    {
        private Dictionary<string, AssetBundleImportData> m_CachedAssetBundles { get; set; }

        public CachingAssetBundleImporter()
        {
            m_CachedAssetBundles = new Dictionary<string, AssetBundleImportData>();
        }

        public override async Task<GameObject> ImportAssetBundleAsync(string path, string assetBundleName, uint version)
        {
            // Example: a path cached at version 3 and requested at 4 is unloaded and removed; the
            // recursive call then finds no entry, loads version 4 and caches it.
            if (m_CachedAssetBundles.ContainsKey(path))
            {
                var cachedAssetBundle = m_CachedAssetBundles[path];
                if (cachedAssetBundle.Version == version)
                {
                    return await ProccessAssetBundleAsync(m_CachedAssetBundles[path].AssetBundle, assetBundleName);
                }
                else
                {
                    m_CachedAssetBundles[path].AssetBundle.Unload(true);
                    m_CachedAssetBundles.Remove(path);
                    return await ImportAssetBundleAsync(path, assetBundleName, version);
                }
            }
            AssetBundle loadedAssetBundle = await LoadAssetBundleAsync(path, version);
            // A failed load is not cached, so the next request for that path tries again.
            if (loadedAssetBundle != null)
            {
                m_CachedAssetBundles.Add(path, new AssetBundleImportData
                {
                    AssetBundlePath = path,
                    Version = version,
                    AssetBundle = loadedAssetBundle
                });

                return await ProccessAssetBundleAsync(loadedAssetBundle, assetBundleName);
            }

            return null;
        }
        public override async Task UnloadAllAssetBundles()
        {
            await UnloadAllAssetBundlesCor();
        }

        private IEnumerator UnloadAllAssetBundlesCor()
        {
            // Exceptions from Unload are ignored, and the bundle object is destroyed regardless; a
            // yield follows each bundle.
            foreach (AssetBundleImportData assetBundle in m_CachedAssetBundles.Values)
            {
                try
                {
                    assetBundle.AssetBundle?.Unload(true);
                }
                catch
                {
                }
                finally
                {
                    UnityEngine.Object.Destroy(assetBundle.AssetBundle);
                }
                yield return null;
            }

            // Swapping in a new dictionary after the loop avoids changing the collection while it
            // is being enumerated.
            m_CachedAssetBundles = new Dictionary<string, AssetBundleImportData>();
        }
    }
}
