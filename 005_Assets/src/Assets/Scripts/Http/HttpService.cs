/*
 * Sends built requests through Unity networking and derives a shared online flag from whether each
 * finished request hit a connection error. While a call is in flight, the request and its
 * UnityWebRequest sit in two lists so that Dispose can release them. Each call adds both entries,
 * awaits completion, removes them and wraps the result in an HttpResponse that the caller then
 * owns. The progress variant polls the operation once per frame, copies progress and downloaded
 * bytes into the request, and aborts when its Cancel flag is set.
 */
using DependencyInjectionFramework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public class HttpService : BaseInjectableObject, IHttpService, IDisposable
    {
        /// <summary>
        /// Static, so subscribers hear changes made through any instance; the sender argument
        /// passed here is null.
        /// </summary>
        public static event EventHandler<bool> OnOnlineStatusChanged;

        public bool IsOnline
        {
            get
            {
                return m_IsOnline;
            }
            set
            {
                if (m_IsOnline != value)
                {
                    m_IsOnline = value;
                    OnOnlineStatusChanged?.Invoke(null, value);
                }
            }
        }
        /// <summary>
        /// Static backing field, so every HttpService instance reads and writes the same flag,
        /// which starts as online.
        /// </summary>
        private static bool m_IsOnline = true;
        private List<UnityWebRequest> _runnigUnityRequests;
        private List<BaseHttpRequest> _runnigRequests;

        public HttpService()
        {
            _runnigUnityRequests = new List<UnityWebRequest>();
            _runnigRequests = new List<BaseHttpRequest>();
        }

        public async Task<HttpResponse> DoRequestAsync(BaseHttpRequest request)
        {
            if (!_runnigRequests.Contains(request))
                _runnigRequests.Add(request);

            UnityWebRequest webRequest = request.BuildUnityWebRequest();

            if (!_runnigUnityRequests.Contains(webRequest))
                _runnigUnityRequests.Add(webRequest);

            await webRequest.SendWebRequest();

            if (_runnigUnityRequests.Contains(webRequest))
                _runnigUnityRequests.Remove(webRequest);

            // Protocol errors such as a 404 still count as online; only a connection error marks
            // the app offline.
            IsOnline = webRequest.result != UnityWebRequest.Result.ConnectionError;

            if (_runnigRequests.Contains(request))
                _runnigRequests.Remove(request);

            // The web request has already left the tracking list at this point, so only the
            // returned HttpResponse disposes it afterwards.
            return new HttpResponse(webRequest);
        }

        public async Task<HttpResponse> DoRequestWithProgressAsync(BaseHttpRequestWithProgress request)
        {
            if (!_runnigRequests.Contains(request))
                _runnigRequests.Add(request);

            UnityWebRequest webRequest = request.BuildUnityWebRequest();

            if (!_runnigUnityRequests.Contains(webRequest))
                _runnigUnityRequests.Add(webRequest);

            var result = webRequest.SendWebRequest();

            await DoRequestWithProgressCoroutine(result, request, webRequest);

            if (_runnigUnityRequests.Contains(webRequest))
                _runnigUnityRequests.Remove(webRequest);

            // A cancelled request ends through Abort, whose result says nothing about
            // connectivity, so the online flag is left unchanged.
            if (!request.Cancel) IsOnline = webRequest.result != UnityWebRequest.Result.ConnectionError;

            if (_runnigRequests.Contains(request))
                _runnigRequests.Remove(request);

            return new HttpResponse(webRequest);
        }

        private IEnumerator DoRequestWithProgressCoroutine(UnityWebRequestAsyncOperation result, BaseHttpRequestWithProgress request, UnityWebRequest webRequest)
        {
            // Loops one frame at a time until the operation reports full progress. The last values
            // written to the request are those seen before completion, so listeners may not
            // receive a final 1.
            while (result.progress < 1)
            {
                if (request.Cancel)
                {
                    webRequest.Abort();
                    yield break;
                }
                request.Progress = result.progress;
                request.DownloadedBytes = webRequest.downloadedBytes;
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// Releases only the requests still in flight; finished ones were already removed from both
        /// lists.
        /// </summary>
        public void Dispose()
        {
            Debug.Log($"Disposing {_runnigUnityRequests.Count} unity requests.");
            foreach (var req in _runnigUnityRequests)
                req?.Dispose();

            Debug.Log($"Disposing {_runnigRequests.Count} requests.");
            foreach (var req in _runnigRequests)
                req?.Dispose();
        }
    }
}
