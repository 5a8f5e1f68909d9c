using UnityEngine;

/// <summary>
/// Opens web addresses from a presentation in the browser. An address may carry data-binding parameters
/// (@[key], @{group|separator=;}, see CalraToURL): they are filled from the viewer's data-binding store first.
/// </summary>
public class WebBrowser : Singleton<WebBrowser>
{
	public void OpenURL(string url)
	{
		// A null or empty address opens nothing.
		if (string.IsNullOrEmpty(url))
		{
			return;
		}

		foreach (var parameter in CalraToURL.GetCalraToUrlParameters(url))
		{
			// Each parameter's literal substring in the address is replaced by its data-bound
			// value before opening.
			url = url.Replace(parameter.UrlSubstring, parameter.GetUrlData());
		}

		Application.OpenURL(url);
	}
}
