/*
 * Reads asset bundles from local files through UnityWebRequest and unloads them in a mode that
 * depends on the platform. Both import methods share LoadAssetBundleAsync and return null after
 * logging an error when no bundle comes back. ImportAssetBundleAsync also loads a named GameObject
 * from the bundle. Every method is virtual and can be overridden.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace CalraTo.AR.AssetBundles
{
    public interface IAssetBundleImporter
    {
        Task<GameObject> ImportAssetBundleAsync(string path, string assetBundle);
        Task<AssetBundle> ImportAssetBundleOnlyAsync(string path, string assetBundle);
        void UnloadAssetBundle(AssetBundle bundle);
    }

    public class BaseAssetBundleImporter : IAssetBundleImporter
    {
        public virtual async Task<GameObject> ImportAssetBundleAsync(string path, string assetBundleName)
        {
            var bundle = await LoadAssetBundleAsync(path);

            if (bundle == null)
            {
                Debug.LogError("Failed to load AssetBundle!");
                return null;
            }

            // Returns null if the bundle has no GameObject asset by that name.
            return bundle.LoadAsset<GameObject>(assetBundleName);
        }

        public virtual async Task<AssetBundle> ImportAssetBundleOnlyAsync(string path, string assetBundleName)
        {
            var bundle = await LoadAssetBundleAsync(path);

            if (bundle == null)
            {
                Debug.LogError("Failed to load AssetBundle!");
                return null;
            }

            return bundle;
        }

        public virtual void UnloadAssetBundle(AssetBundle bundle)
        {
            // Android can only unload all loaded AssetBundles together when loading from the device
            if (Application.platform == RuntimePlatform.Android)
            {
                // Unload(false) frees the bundle but keeps the assets and instances already loaded
                // from it.
                bundle.Unload(false);
            }
            else
            {
                // This unloads everything used by the AssetBundle, though components/scripts will be removed
                bundle.Unload(true);
            }
        }

        protected virtual async Task<AssetBundle> LoadAssetBundleAsync(string path)
        {
            // The path is appended directly after the scheme, so it must be an absolute local file
            // path.
            var uri = "file://" + path;

            // The 0 is the CRC argument, which turns off checksum checking. The using declaration
            // disposes the request only after GetContent has read from it.
            using var uwr = UnityWebRequestAssetBundle.GetAssetBundle(uri, 0);

            await uwr.SendWebRequest();

            return DownloadHandlerAssetBundle.GetContent(uwr);
        }
    }
}
