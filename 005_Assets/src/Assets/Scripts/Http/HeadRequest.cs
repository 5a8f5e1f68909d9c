/*
 * Builds HEAD requests with no download or upload handler, so only status and headers come back;
 * the request passes through UseAuthorization.
 */
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public class HeadRequest : BaseHttpRequest
    {
        public HeadRequest(string url, string accessToken = "") : base(url, accessToken)
        {
            Method = "HEAD";
        }

        public override UnityWebRequest BuildUnityWebRequest()
        {
            UnityWebRequest webRequest = new UnityWebRequest(Url, Method);

            return UseAuthorization(webRequest);
        }
    }
}
