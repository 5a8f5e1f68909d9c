using System.Text;
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public class PatchRequest : BaseHttpRequest
    {
        private string m_Etag;

        public PatchRequest(string url, string jsonBody, string etag, string accessToken = "") : base(url, accessToken)
        {
            Method = "PATCH";
            m_Etag = etag;
            DownloadHandler = new DownloadHandlerBuffer();
            UploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonBody));
        }

        public override UnityWebRequest BuildUnityWebRequest()
        {
            UnityWebRequest webRequest = new UnityWebRequest(Url, Method);
            webRequest.downloadHandler = DownloadHandler;
            webRequest.uploadHandler = UploadHandler;
            webRequest.SetRequestHeader("Content-Type", "application/json");

            if (!string.IsNullOrEmpty(m_Etag))
                webRequest.SetRequestHeader("If-Match", m_Etag);

            return UseAuthorization(webRequest);
        }
    }
}
