using UnityEngine;

/// <summary>
/// Opens the web addresses of a presentation (web hyperlinks, the open-URL action) in the system's browser.
/// </summary>
public class WebBrowser : Singleton<WebBrowser>
{
    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }
}
