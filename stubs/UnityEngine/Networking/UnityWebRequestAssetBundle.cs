// Stand-in for Unity's asset-bundle download (UnityEngine.Networking): fetches the bundle's bytes, then hands them to AssetBundle.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestAssetBundle
    {
        /// <summary>
        /// The crc and version are ignored here, where Unity checks a nonzero crc and caches
        /// bundles by version.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle() };
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) => GetAssetBundle(uri, crc);
    }

    public class DownloadHandlerAssetBundle : DownloadHandlerBuffer
    {
        private AssetBundle m_Bundle;

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            var handler = www.downloadHandler as DownloadHandlerAssetBundle;
            if (handler == null || www.result != UnityWebRequest.Result.Success)
                return null;
            return handler.m_Bundle ?? (handler.m_Bundle = AssetBundle.LoadFromMemory(handler.data));
        }
    }
}
