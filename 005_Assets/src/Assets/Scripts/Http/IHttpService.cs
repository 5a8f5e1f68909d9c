/*
 * Injectable, disposable HTTP service that sends requests with or without progress reporting and
 * keeps a settable IsOnline flag.
 */
using UnityEngine;

using System.Threading.Tasks;
using UnityEngine.Networking;
using System;
using DependencyInjectionFramework;
using DependecyInjectionFramework.Utils;
using UnityEngine.EventSystems;

namespace CalraTo.Http
{

    public interface IHttpService : IInjectable, IDisposable
    {
        bool IsOnline { get; set; }

        Task<HttpResponse> DoRequestAsync(BaseHttpRequest request);

        Task<HttpResponse> DoRequestWithProgressAsync(BaseHttpRequestWithProgress request);


    }
}
