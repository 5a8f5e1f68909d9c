/*
 * Reuses the POST build, JSON body and Content-Type, but with PATCH as the method. The method is
 * set after the base constructor assigns POST, so the base build uses PATCH.
 */
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public class PatchRequest : PostRequest
    {
        private string m_Etag;

        public PatchRequest(string url, string jsonBody, string etag, string accessToken = "") : base(url, jsonBody, accessToken)
        {
            Method = "PATCH";
            m_Etag = etag;
        }

        public override UnityWebRequest BuildUnityWebRequest()
        {
            UnityWebRequest webRequest = base.BuildUnityWebRequest();

            if (!string.IsNullOrEmpty(m_Etag))
                webRequest.SetRequestHeader("If-Match", m_Etag);

            return webRequest;
        }
    }
}
