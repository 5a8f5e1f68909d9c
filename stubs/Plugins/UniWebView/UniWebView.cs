// Stand-in for the UniWebView plug-in (a native web view): a page load is a real GET that follows redirects and reports where it ended.
using System;
using System.Net.Http;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public class UniWebView : MonoBehaviour
{
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
    public delegate bool ShouldCloseDelegate(UniWebView webView);

    static HttpClient s_Client = new HttpClient();

    public event PageFinishedDelegate OnPageFinished;
    // No native close button here: the page is never closed by the user.
    public event ShouldCloseDelegate OnShouldClose { add { } remove { } }

    public Rect Frame { get; set; }
    public string Url { get; private set; }

    public static void ClearCookies() { }
    public void CleanCache() { }
    public bool Show(bool fade, UniWebViewTransitionEdge edge, float duration, Action completionHandler) { completionHandler?.Invoke(); return true; }
    public bool Hide(bool fade, UniWebViewTransitionEdge edge, float duration, Action completionHandler) { completionHandler?.Invoke(); return true; }

    public async void Load(string url)
    {
        Url = url;
        int status = 0;
        try
        {
            using (var response = await s_Client.GetAsync(url))
            {
                Url = response.RequestMessage.RequestUri.ToString();
                status = (int)response.StatusCode;
            }
        }
        catch (HttpRequestException ex) { Debug.LogError(ex.Message); }
        OnPageFinished?.Invoke(this, status, Url);
    }
}
