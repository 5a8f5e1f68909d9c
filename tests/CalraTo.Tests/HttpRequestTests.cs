/*
 * Tests of the app's HTTP request classes against a local HttpListener on a free loopback port.
 * The listener echoes the method, Authorization, content type, If-Match and body separated by
 * spaces; it answers 401 on /secret without the token tok and sends 300000 x characters for /big.
 * Run builds the UnityWebRequest, sends it, spins until progress reaches 1 or 10 seconds pass, and
 * wraps it in HttpResponse for the asserts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalraTo.Http;
using UnityEngine.Networking;
using Xunit;

public class HttpRequestTests : IDisposable
{
    private readonly HttpListener m_Listener = new HttpListener();
    private readonly string m_Base;

    public HttpRequestTests()
    {
        m_Base = $"http://127.0.0.1:{FreePort()}/";
        m_Listener.Prefixes.Add(m_Base);
        m_Listener.Start();
        Task.Run(async () =>
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once Dispose closes the listener, and the loop ends
                // there.
                try { ctx = await m_Listener.GetContextAsync(); } catch { return; }
                var req = ctx.Request;
                string body = new StreamReader(req.InputStream).ReadToEnd();
                // Only the status is set; the echo body still goes out, and
                // UnauthorizedIsProtocolError reads it.
                if (req.Url.AbsolutePath == "/secret" && req.Headers["Authorization"] != "Bearer tok") ctx.Response.StatusCode = 401;
                string answer = req.Url.AbsolutePath == "/big" ? new string('x', 300000)
                    : $"{req.HttpMethod} {req.Headers["Authorization"]} {req.ContentType} {req.Headers["If-Match"]} {body}";
                var bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentLength64 = bytes.Length;
                // HEAD gets the length header but no body.
                if (req.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => m_Listener.Close();

    private static int FreePort()
    {
        // Port 0 lets the OS pick a free port; the listener is stopped at once and only the number
        // is kept.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private static HttpResponse Run(BaseHttpRequest request)
    {
        var webRequest = request.BuildUnityWebRequest();
        var op = webRequest.SendWebRequest();
        // Waits at most 10 seconds; a response is built even when the wait timed out.
        SpinWait.SpinUntil(() => op.progress >= 1f, 10000);
        return new HttpResponse(webRequest);
    }

    [Fact]
    public void GetAndPostRoundTrip()
    {
        var get = Run(new GetRequest(m_Base + "secret", "tok"));
        Assert.Equal(UnityWebRequest.Result.Success, get.Request.result);
        Assert.Equal(200, get.StatusCode);
        // Empty fields still leave their separators: after GET and the token, the empty content
        // type, If-Match and body give three trailing spaces.
        Assert.Equal("GET Bearer tok   ", get.Text);

        var post = Run(new PostRequest(m_Base + "meetings", "{\"a\":1}", "tok"));
        Assert.False(post.ErrorOccurred);
        Assert.Equal("POST Bearer tok application/json  {\"a\":1}", post.Text);

        // The empty last argument leaves Authorization blank, hence two spaces after PATCH, and
        // the third argument arrives as If-Match.
        var patch = Run(new PatchRequest(m_Base + "meetings/1", "{}", "W/\"3\"", ""));
        Assert.Equal("PATCH  application/json W/\"3\" {}", patch.Text);
    }

    [Fact]
    public void HeadGivesLengthAndDownloadWritesFile()
    {
        Assert.Equal(300000, Run(new HeadRequest(m_Base + "big", "")).Length);

        string path = Path.GetTempFileName();
        var request = new GetRequestWithProgress(m_Base + "big", path, p => { }, b => { }, "");
        var response = Run(request);
        ((ToFileDownloadHandler)request.DownloadHandler).Dispose();
        // The handler is disposed before the file is measured, so every written byte is on disk
        // for the length check.
        Assert.Equal(300000, response.DownloadedBytes);
        Assert.Equal(300000, new FileInfo(path).Length);
        File.Delete(path);
    }

    [Fact]
    public void UnauthorizedIsProtocolError()
    {
        var response = Run(new GetRequest(m_Base + "secret", "wrong"));
        Assert.True(response.ErrorOccurred);
        Assert.Equal(UnityWebRequest.Result.ProtocolError, response.Request.result);
        Assert.Equal("HTTP/1.1 401 Unauthorized", response.Request.error);
        Assert.StartsWith("GET Bearer wrong", response.Text);
    }

    [Fact]
    public void RefusedConnectionIsConnectionError()
    {
        // A fresh port with nothing listening refuses the connection, which leaves no status code
        // (0).
        var response = Run(new GetRequest($"http://127.0.0.1:{FreePort()}/", ""));
        Assert.Equal(UnityWebRequest.Result.ConnectionError, response.Request.result);
        Assert.Equal(0, response.StatusCode);
        Assert.True(response.ErrorOccurred);
    }
}
