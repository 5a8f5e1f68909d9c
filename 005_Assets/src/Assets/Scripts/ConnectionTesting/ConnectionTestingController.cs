/*
 * Decides whether the app is online by sending two requests in sequence, first a general internet
 * check and then a check against the app's server, and records the outcome in the injected HTTP
 * service's IsOnline flag. The HTTP service is obtained in InitializeDependencies, and
 * CheckConnectionsAsync waits for initialization before using it. The server request is sent only
 * when the internet request succeeded.
 */
using DependencyInjectionFramework;
using CalraTo.Http;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace CalraTo.ConnectionTesting
{
    public class ConnectionTestingController : BaseInjectingObject, IConnectionTestingController
    {

        private IHttpService m_HttpService;

        public override void InitializeDependencies()
        {
            InjectDependencies<IHttpService>();

            m_HttpService = Dependencies<IHttpService>();
        }

        /// <summary>
        /// Cancellation is checked only between steps, never during a request. A cancelled token
        /// throws before IsOnline is written, so the flag keeps its previous value. Every path that
        /// completes sets IsOnline to the returned result.
        /// </summary>
        public async Task<bool> CheckConnectionsAsync(CancellationToken token)
        {
            await WaitForInitialization();
            token.ThrowIfCancellationRequested();
            if (await CheckConnectionToInternetAsync())
            {
                token.ThrowIfCancellationRequested();
                if (await CheckConnectionToCynoRixServerAsync())
                {
                    m_HttpService.IsOnline = true;
                    return true;
                }
                else
                {
                    m_HttpService.IsOnline = false;
                    return false;
                }
            }else
            {
                m_HttpService.IsOnline = false;
                return false;
            }
        }

        private async Task<bool> CheckConnectionToInternetAsync()
        {
            UnityWebRequest webRequest = new UnityWebRequest(CalraTo.Api.ApiManager.ServerUrl("google.com"));
            await webRequest.SendWebRequest();

            // Either an HTTP error status or a network-level failure counts as no connection, and
            // the request's error text is logged.
            if (webRequest.isHttpError || webRequest.isNetworkError)
            {
                Debug.Log("Check internet connection error - " + webRequest.error);
                return false;
            }
            else
            {
                Debug.Log("Check internet connection success");
                return true;
            }
        }

        private async Task<bool> CheckConnectionToCynoRixServerAsync()
        {
            UnityWebRequest webRequest = new UnityWebRequest(CalraTo.Api.ApiManager.ServerUrl("https://teams.server.example/"));
            await webRequest.SendWebRequest();

            if (webRequest.isHttpError || webRequest.isNetworkError)
            {
                Debug.Log("Check server connection error - " + webRequest.error);
                return false;
            }
            else
            {
                Debug.Log("Check server connection success");
                return true;
            }
        }
    }
}
