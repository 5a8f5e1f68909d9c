/*
 * Builds JSON POST requests. The body is UTF-8 encoded once in the constructor, and
 * DownloadHandlerBuffer keeps the response in memory.
 */
using System.Text;
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public class PostRequest : BaseHttpRequest
    {
        public PostRequest(string url, string jsonBody, string accessToken = "") : base(url, accessToken)
        {
            Method = "POST";
            DownloadHandler = new DownloadHandlerBuffer();
            // A null jsonBody makes GetBytes throw here, at construction time.
            UploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonBody));
        }

        public override UnityWebRequest BuildUnityWebRequest()
        {
            UnityWebRequest webRequest = new UnityWebRequest(Url, Method);
            webRequest.downloadHandler = DownloadHandler;
            webRequest.uploadHandler = UploadHandler;
            webRequest.SetRequestHeader("Content-Type", "application/json");

            return UseAuthorization(webRequest);
        }
    }
}
