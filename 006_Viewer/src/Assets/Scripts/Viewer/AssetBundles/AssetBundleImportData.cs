using UnityEngine;

namespace CalraTo.Viewer.AssetBundles
{
    /// <summary>
    /// An asset bundle loaded from a file, with the version it was loaded at.
    /// </summary>
    public class AssetBundleImportData
    {
        public string AssetBundlePath { get; set; }
        /// <summary>
        /// Matches the uint version passed to the importer's load calls.
        /// </summary>
        public uint Version { get; set; }
        public AssetBundle AssetBundle { get; set; }
    }
}
