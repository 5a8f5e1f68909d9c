using UnityEngine;

/// <summary>
/// Opens the web addresses of a presentation (web hyperlinks, the open-URL action) in the system's browser. An address may
/// carry data-binding parameters (@[key], @{group|separator=;}, see CalraToURL): they are filled from the viewer's store first.
/// </summary>
public class WebBrowser : Singleton<WebBrowser>
{
    public void OpenURL(string url)
    {
        foreach (var parameter in CalraToURL.GetCalraToUrlParameters(url ?? ""))
        {
            url = url.Replace(parameter.UrlSubstring, parameter.GetUrlData());
        }

        Application.OpenURL(url);
    }
}
