/*
 * Defines the common shape of an outgoing HTTP request. Subclasses set the method and handlers and
 * turn themselves into a UnityWebRequest through BuildUnityWebRequest, calling UseAuthorization to
 * add a bearer header. The progress variant adds a cancel flag and two observed values, progress
 * and downloaded bytes. Their setters fire the caller's callbacks only when the value really
 * changes, so a polling loop can write them every frame without flooding listeners. Disposing
 * releases whichever handlers the subclass created.
 */
using System;
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public abstract class BaseHttpRequest : IDisposable
    {
        public BaseHttpRequest(string url, string accessToken)
        {
            Url = url;
            AccessToken = accessToken;
        }

        public string Url { get; protected set; }
        public string Method { get; protected set; }
        public string AccessToken { get; protected set; }
        public DownloadHandler DownloadHandler { get; protected set; }
        public UploadHandler UploadHandler { get; protected set; }

        /// <summary>
        /// A null or empty token leaves the request untouched, so anonymous calls send no
        /// Authorization header. Otherwise the header reads "Bearer " followed by the token, and
        /// the same instance is returned for chaining.
        /// </summary>
        public virtual UnityWebRequest UseAuthorization(UnityWebRequest webRequest)
        {
            if (!string.IsNullOrEmpty(AccessToken))
                webRequest.SetRequestHeader("Authorization", $"Bearer {AccessToken}");

            return webRequest;
        }

        public abstract UnityWebRequest BuildUnityWebRequest();

        /// <summary>
        /// Only the handlers held in these properties are disposed; the UnityWebRequest built from
        /// them is not tracked here.
        /// </summary>
        public void Dispose()
        {
            DownloadHandler?.Dispose();
            UploadHandler?.Dispose();
        }
    }

    public abstract class BaseHttpRequestWithProgress : BaseHttpRequest, IDisposable
    {
        private Action<float> m_OnProgressChanged;
        private Action<ulong> m_OnDownloadedBytes;
        private float m_Progress;
        private ulong m_DownloadedBytes;
        
        public float Progress
        {
            get
            {
                return m_Progress;
            }
            set
            {
                // Exact float comparison, so writing the same value twice in a row, e.g. 0.5 then
                // 0.5, raises only one callback.
                if (m_Progress != value)
                {
                    m_Progress = value;
                    m_OnProgressChanged?.Invoke(value);
                }
            }
        }

        public bool Cancel { get; set; }

        public ulong DownloadedBytes
        {
            get
            {
                return m_DownloadedBytes;
            }
            set
            {
                if (m_DownloadedBytes != value)
                {
                    m_DownloadedBytes = value;
                    m_OnDownloadedBytes?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// The downloaded-bytes callback stays null with this constructor, so DownloadedBytes
        /// changes are stored but not reported.
        /// </summary>
        public BaseHttpRequestWithProgress(string url, string accessToken, Action<float> onProgressChangedCallback) : base(url, accessToken)
        {
            m_OnProgressChanged = onProgressChangedCallback;
        }

        public BaseHttpRequestWithProgress(string url, string accessToken, Action<float> onProgressChangedCallback, Action<ulong> onDownloadedBytesCallback) : base(url, accessToken)
        {
            m_OnProgressChanged = onProgressChangedCallback;
            m_OnDownloadedBytes = onDownloadedBytesCallback;
        }
    }
}
