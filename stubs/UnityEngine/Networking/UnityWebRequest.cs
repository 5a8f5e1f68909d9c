// Stand-in for Unity's UnityWebRequest: real HTTP through one shared HttpClient (file:// read from disk); the body
// streams to the download handler on a background task, completion reaches the main thread through AsyncOperation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly List<KeyValuePair<string, string>> m_RequestHeaders = new List<KeyValuePair<string, string>>();
        private Dictionary<string, string> m_ResponseHeaders;
        private UnityWebRequestAsyncOperation m_Operation;
        private CancellationTokenSource m_Cancel;
        private int m_Finished;
        private long m_Downloaded;
        private long m_ContentLength = -1;
        private volatile bool m_UploadDone;

        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError || result == Result.DataProcessingError;
        public bool isHttpError => result == Result.ProtocolError;
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref m_Downloaded);
        public ulong uploadedBytes => m_UploadDone ? (ulong)(uploadHandler?.data?.Length ?? 0) : 0;
        /// <summary>
        /// Upload progress stays 0 until response headers arrive and then jumps to 1, as
        /// uploadedBytes does, where Unity reports bytes as they are sent.
        /// </summary>
        public float uploadProgress => m_UploadDone ? 1f : 0f;
        public float downloadProgress
        {
            get
            {
                if (m_Finished != 0) return 1f;
                long length = Interlocked.Read(ref m_ContentLength);
                return length > 0 ? Math.Min(1f, (float)downloadedBytes / length) : 0f;
            }
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            request.uploadHandler = new UploadHandlerRaw(formData.Encode()) { contentType = formData.ContentType };
            return request;
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = Guid.NewGuid().ToString("N");
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            request.uploadHandler = new UploadHandlerRaw(MultipartForm.Serialize(multipartFormSections, boundary)) { contentType = "multipart/form-data; boundary=" + boundary };
            return request;
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public void SetRequestHeader(string name, string value) => m_RequestHeaders.Add(new KeyValuePair<string, string>(name, value));

        public string GetResponseHeader(string name)
        {
            var headers = m_ResponseHeaders;
            return headers != null && headers.TryGetValue(name, out var value) ? value : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = new CancellationTokenSource();
            // Each call starts a new request and replaces the operation, where Unity throws if a
            // request is sent a second time.
            Task.Run(() => RunAsync(m_Cancel.Token));
            return m_Operation;
        }

        public void Abort()
        {
            m_Cancel?.Cancel();
            if (m_Operation != null) Finish(Result.ConnectionError, "Request aborted");
        }

        public void Dispose()
        {
            if (m_Operation != null && m_Finished == 0) Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        private void Finish(Result value, string message)
        {
            if (Interlocked.Exchange(ref m_Finished, 1) != 0) return;
            error = message;
            result = value;
            m_Operation.Complete();
        }

        private async Task RunAsync(CancellationToken token)
        {
            try
            {
                string address = url.Contains("://") ? url : "http://" + url;
                if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = new Uri(address).LocalPath;
                    if (!File.Exists(path)) { Finish(Result.ConnectionError, "Cannot connect to destination host"); return; }
                    using (var file = File.OpenRead(path))
                        await ReceiveBodyAsync(file, file.Length, token);
                    Finish(Result.Success, null);
                    return;
                }

                using (var message = new HttpRequestMessage(new HttpMethod(method), address))
                {
                    if (uploadHandler?.data != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                    }
                    foreach (var header in m_RequestHeaders)
                    {
                        if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                        else
                            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    using (var response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        m_UploadDone = true;
                        responseCode = (long)response.StatusCode;
                        m_ResponseHeaders = response.Headers.Concat(response.Content.Headers)
                            .ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
                        using (var body = await response.Content.ReadAsStreamAsync(token))
                            await ReceiveBodyAsync(body, response.Content.Headers.ContentLength ?? -1, token);

                        if ((int)response.StatusCode >= 400)
                            Finish(Result.ProtocolError, $"HTTP/{response.Version.Major}.{response.Version.Minor} {responseCode} {response.ReasonPhrase}");
                        else
                            Finish(Result.Success, null);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, "Request aborted");
            }
            catch (HttpRequestException ex)
            {
                Finish(Result.ConnectionError, ex.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host"
                    : ex.HttpRequestError == HttpRequestError.SecureConnectionError ? "Unable to complete SSL connection"
                    : ex.HttpRequestError == HttpRequestError.ConnectionError ? "Cannot connect to destination host" : ex.Message);
            }
            catch (Exception ex)
            {
                Finish(Result.DataProcessingError, ex.Message);
            }
        }

        private async Task ReceiveBodyAsync(Stream body, long length, CancellationToken token)
        {
            var handler = downloadHandler;
            Interlocked.Exchange(ref m_ContentLength, length);
            if (length >= 0) handler?.OnContentLength((ulong)length);

            byte[] buffer = handler?.ChunkBuffer ?? new byte[64 * 1024];
            int read;
            while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                Interlocked.Add(ref m_Downloaded, read);
                if (handler != null && !handler.OnData(buffer, read))
                    throw new InvalidDataException("Download handler refused the data");
                if (m_Finished == 0) m_Operation.progress = Math.Min(0.99f, downloadProgress);
            }
            handler?.OnComplete();
        }
    }
}
