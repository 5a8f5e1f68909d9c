/*
 * Loads a versioned asset bundle asynchronously and yields a GameObject, and also unloads all
 * bundles.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.Viewer.AssetBundles
{
    public interface IAssetBundleImporter
    {
        Task<GameObject> ImportAssetBundleAsync(string path, string assetBundleName, uint version);
        Task UnloadAllAssetBundles();
    }
}
