/*
 * Wraps a finished UnityWebRequest and exposes its body, status, progress and two headers as
 * read-only properties. Each property first checks for a missing request and then returns a
 * neutral value: empty text, null data, zero counts or a null date. ErrorOccurred is the exception
 * and reports a missing request as an error. Disposing the response disposes the wrapped request,
 * so the body has to be read before that.
 */
using System;
using CalraTo.Http.Exceptions;
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public class HttpResponse : IDisposable
    {
        public string Text
        {
            get
            {
                if (Request == null)
                    return "";

                return Request.downloadHandler.text;
            }
        }
        public byte[] Data
        {
            get
            {
                if (Request == null)
                    return null;

                return Request.downloadHandler.data;
            }
        }
        public bool ErrorOccurred
        {
            get
            {
                if (Request == null)
                    return true;

                // Any of the three failure results counts as an error, while Success and
                // InProgress do not.
                return Request.result == UnityWebRequest.Result.DataProcessingError || Request.result == UnityWebRequest.Result.ProtocolError || Request.result == UnityWebRequest.Result.ConnectionError;
            }
        }
        public long StatusCode
        {
            get
            {
                if (Request == null)
                    return 0;

                return Request.responseCode;
            }
        }
        public long Length
        {
            get
            {
                // A missing header or one that is not a whole number gives 0, so 0 cannot tell an
                // empty body from an unknown length.
                if (Request != null && long.TryParse(Request.GetResponseHeader("content-length"), out long length))
                    return length;
                return 0;
            }
        }
        public float DownloadProgress
        {
            get
            {
                if (Request == null)
                    return 0;

                return Request.downloadProgress;
            }
        }
        public float UploadProgress
        {
            get
            {
                if (Request == null)
                    return 0;

                return Request.uploadProgress;
            }
        }
        public UnityWebRequest Request { get; private set; }

        public long DownloadedBytes
        {
            get
            {
                if (Request == null)
                    return 0;

                return MapULongToLong(Request.downloadedBytes);
            }
        }

        public long UploadedBytes
        {
            get
            {
                if (Request == null)
                    return 0;

                return MapULongToLong(Request.uploadedBytes);
            }
        }

        public DateTimeOffset? LastModified
        {
            get
            {
                // A missing or unparsable Last-Modified header yields null instead of throwing.
                if (Request != null && DateTimeOffset.TryParse(Request.GetResponseHeader("Last-Modified"), out var lastModified))
                    return lastModified;
                return null;
            }
        }


        public HttpResponse(UnityWebRequest webRequest)
        {
            try
            {
                Request = webRequest;
            }
            catch (Exception ex)
            {
                if (webRequest is null)
                    throw new NullResponseException("Response from server is null.", ex);
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Clamps instead of casting directly: a plain cast of a value above long.MaxValue, e.g.
        /// 2^63, would wrap to a negative number.
        /// </summary>
        private long MapULongToLong(ulong ulongValue)
        {
            return ulongValue > long.MaxValue ? long.MaxValue : (long)ulongValue;
        }

        public void Dispose()
        {
            Request?.Dispose();
        }
    }
}
