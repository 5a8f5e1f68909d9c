/*
 * Builds GET requests that stream the response body to outputPath through a 64 KiB buffer. The
 * progress and byte-count callbacks are handed to the base class.
 */
using System;
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public class GetRequestWithProgress : BaseHttpRequestWithProgress
    {
        private const int BUFFER_SIZE = 64 * 1024;

        public GetRequestWithProgress(string url, string outputPath, Action<float> onProgressChangedCallback, Action<ulong> onDownloadedBytesCallback, string accessToken = "") : base(url, accessToken, onProgressChangedCallback, onDownloadedBytesCallback)
        {
            Method = "GET";
            DownloadHandler = new ToFileDownloadHandler(new byte[BUFFER_SIZE], outputPath);
        }

        public override UnityWebRequest BuildUnityWebRequest()
        {
            UnityWebRequest webRequest = new UnityWebRequest(Url, Method);
            // Every request built gets the same handler instance made in the constructor.
            webRequest.downloadHandler = DownloadHandler;

            return UseAuthorization(webRequest);
        }
    }
}
