/*
 * Fronts a caching importer that loads GameObjects from local asset bundle files. Static helpers
 * derive bundle file names and local versions from a URL, and a folder name from the platform. It
 * also keeps a list of URLs registered as XR assets, with spaces encoded so both spellings match.
 */
using CalraTo.PoolingSystemNS.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.Viewer.AssetBundles
{
    public class AssetBundleManager
    {
        public static string ASSET_BUNDLE_FILE_EXTENSION = "unity3d";
        private IAssetBundleImporter m_AssetBundleImporter { get; set; }
        private List<string> m_XrAssets = new List<string>();
        public AssetBundleManager()
        {
            m_AssetBundleImporter = new CachingAssetBundleImporter();
        }

        public async Task<GameObject> LoadAssetBundleAsync(string path, string name, uint version)
        {
            return await m_AssetBundleImporter.ImportAssetBundleAsync(path, name, version);
        }

        /// <summary>
        /// Takes the last non-empty '/' segment: "bundles/trees/" gives "trees", while an empty
        /// string or "///" gives null.
        /// </summary>
        public static string AssetBundleNameFromUrl(string url)
        {
            var parts = url.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
            {
                return parts[parts.Length - 1];
            }
            return null;
        }
        public static string AssetBundleFileName(string url, bool devAsset = false)
        {
            var assetBundleName = AssetBundleNameFromUrl(url);

            if (!string.IsNullOrEmpty(assetBundleName))
            {
                var appendFix = "";
                // The suffix is never doubled: "trees" with devAsset gives "trees_DEV.unity3d",
                // and "trees_DEV" gives the same.
                if (!assetBundleName.EndsWith("_DEV") && devAsset) appendFix = "_DEV";
                return string.Format("{0}{1}.{2}", assetBundleName, appendFix, ASSET_BUNDLE_FILE_EXTENSION);
            }

            return null;
        }
        /// <summary>
        /// Returns -2 when the bundle file is missing, 0 when it exists without a readable integer
        /// in its .version file, and otherwise the parsed number.
        /// </summary>
        public static int GetLocalAssetBundleFileVersion(string folderPath, string url, bool devAsset = false)
        {
            var localVersion = 0;
            var assetBundleFileName = AssetBundleFileName(url, devAsset);
            var assetBundleFilePath = System.IO.Path.Combine(folderPath, assetBundleFileName);
            if (System.IO.File.Exists(assetBundleFilePath))
            {
                // The version file is named from the URL alone, without the _DEV suffix added for
                // devAsset, so "trees" reads "trees.version" either way.
                var assetBundleVersionFileName = AssetBundleNameFromUrl(url) + ".version";
                var assetBundleVersionFilePath = System.IO.Path.Combine(folderPath, assetBundleVersionFileName);
                if (File.Exists(assetBundleVersionFilePath))
                {
                    string fileText = System.IO.File.ReadAllText(assetBundleVersionFilePath);
                    int v;
                    // TryParse accepts surrounding whitespace, so a trailing newline in the file
                    // still parses.
                    if (Int32.TryParse(fileText, out v))
                    {
                        localVersion = v;
                    }
                }
            }
            else
            {
                return -2;
            }
            return localVersion;
        }
        public static string GetBundlePlatformName(RuntimePlatform platform)
        {
            // Every platform other than Android and iOS, including the editor, maps to
            // "standalone".
            var folderName = "standalone";
            switch (platform)
            {
                case RuntimePlatform.Android: folderName = "android"; break;
                case RuntimePlatform.IPhonePlayer: folderName = "ios"; break;
            }
            return folderName;
        }
        public void RegisterXrAsset(string url)
        {
            // Encoding spaces makes "a b" and "a%20b" the same entry, and IsXrAsset applies the
            // same change before its lookup.
            url = url.Replace(" ", "%20");
            if (!m_XrAssets.Contains(url))
            {
                m_XrAssets.Add(url);
            }
        }
        public bool IsXrAsset(string url)
        {
            return m_XrAssets.Contains(url.Replace(" ", "%20"));
        }
        public async Task ClearMemoryAsync()
        {
            await m_AssetBundleImporter.UnloadAllAssetBundles();
        }
    }
}
