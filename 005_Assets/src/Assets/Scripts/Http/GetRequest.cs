/*
 * Builds a GET request whose response body is collected into a buffer download handler, adding the
 * bearer header when a token is present.
 */
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public class GetRequest : BaseHttpRequest
    {
        public GetRequest(string url, string accessToken = "") : base(url, accessToken)
        {
            Method = "GET";
            // Created once per GetRequest and attached to every web request this object builds;
            // the base Dispose releases it.
            DownloadHandler = new DownloadHandlerBuffer();
        }

        public override UnityWebRequest BuildUnityWebRequest()
        {
            UnityWebRequest webRequest = new UnityWebRequest(Url, Method);
            webRequest.downloadHandler = DownloadHandler;

            return UseAuthorization(webRequest);
        }
    }
}
