/*
 * Static helpers that derive asset bundle file names and download URLs from a content URL. A
 * bundle's name is the URL's last path segment, with "_DEV" appended in cmMode. Locally it is
 * stored as name.unity3d next to a name.version file that holds an integer. PlatformBundleURL
 * picks a base URL from cmMode and content type, then inserts a version folder and a versioned,
 * platform-tagged file name.
 */
using CalraTo.FileManagement.CalraToFiles.Enums;
using System;
using System.IO;
using UnityEngine;

namespace CalraTo.AssetBundles
{
    public class AssetBundleManager
    {
        public const int AssetBundleVersion = 1;
        public const string PRESENTATION_VIEWER_VERSION = "2_1";
        public static string ASSET_BUNDLE_FILE_EXTENSION = "unity3d";

        /// <summary>
        /// Returns -2 when the bundle file is absent. Returns 0 when the bundle exists but its
        /// .version file is missing or not an integer. Otherwise it returns the parsed number.
        /// </summary>
        public static int GetLocalAssetBundleFileVersion(string folderPath, string url, bool cmMode)
        {
            int version = 0;
            string formattedAssetBundleName = AssetBundleManager.AssetBundleFileName(url, cmMode);
            if (File.Exists(Path.Combine(folderPath, formattedAssetBundleName)))
            {
                string versionFileName = $"{AssetBundleManager.AssetBundleNameFromUrl(url, cmMode)}.version";
                string versionPath = Path.Combine(folderPath, versionFileName);
                if (File.Exists(versionPath))
                {
                    var assetBundleVersionString = File.ReadAllText(versionPath);
                    if (int.TryParse(assetBundleVersionString, out int assetBundleVersion)) version = assetBundleVersion;
                }
            }
            else return -2;
            return version;
        }

        public static string AssetBundleFileName(string url, bool cmMode)
        {
            string assetBundleName = AssetBundleManager.AssetBundleNameFromUrl(url, cmMode);
            if (!string.IsNullOrEmpty(assetBundleName)) return $"{assetBundleName}.{ASSET_BUNDLE_FILE_EXTENSION}";
            return null;
        }

        /// <summary>
        /// Example: "a/b/shop" gives "shop", or "shop_DEV" with cmMode. A URL made only of slashes
        /// splits to nothing and gives null.
        /// </summary>
        public static string AssetBundleNameFromUrl(string url, bool cmMode)
        {
            string[] splittedURL = url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (splittedURL.Length > 0)
            {
                var name = splittedURL[splittedURL.Length - 1];
                if (cmMode)
                {
                    name += "_DEV";
                }
                return name;
            }

            return null;
        }

        public static string PlatformBundleURL(string url, bool cmMode, string bundlePlatformName, CalraToFileType contentType = CalraToFileType.CASUAL)
        {
            if (String.IsNullOrEmpty(url))
                return "";

            // Spaces are encoded before splitting, so the name taken below is the encoded form.
            url = url.Replace(" ", "%20");
            string bundleBaseUrl = "http://bundles.example/asset-bundles/";

            if (cmMode)
            {
                if (contentType == CalraToFileType.CASUAL)
                {
                    bundleBaseUrl = "http://bundles.example/asset-bundles-stage/";
                }
                else
                {
                    bundleBaseUrl = "http://bundles.example/asset-bundles-xr-stage/";
                }
            }
            else
            {
                if (contentType != CalraToFileType.CASUAL)
                {
                    bundleBaseUrl = "http://bundles.example/asset-bundles-xr/";
                }
            }

            string[] splittedUrl = url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string assetBundleName = splittedUrl[splittedUrl.Length - 1];
            string pathWithoutName = url.Replace(assetBundleName, "");

            // With the constants above this is "1U2_1".
            string assetBundleVersion = $"{AssetBundleManager.AssetBundleVersion}U{PRESENTATION_VIEWER_VERSION}";

            // Example: url "x/show", platform "Android", CASUAL, no cmMode gives the ServerUrl
            // result for the base, then "x/1U2_1/show_v1U2_1_Android.unity3d".
            return $"{CalraTo.Api.ApiManager.ServerUrl(bundleBaseUrl)}{pathWithoutName}{assetBundleVersion}/{assetBundleName}_v{assetBundleVersion}_{bundlePlatformName}.{ASSET_BUNDLE_FILE_EXTENSION}";
        }
    }
}
