/*
 * Disposable web view controller that loads a URL.
 */
using System;

namespace CalraTo.Utils.WebView
{
    public interface IWebViewController : IDisposable
    {
        void LoadPage(string url);
    }
}
