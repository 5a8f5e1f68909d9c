using System;

namespace CalraTo.Utils.WebView
{
	public interface IWebView
	{
        /// <summary>
        /// Reproting to iOS the webpage is closed
        /// </summary>
        event Action OnNativeWebViewClosed;

        /// <summary>
        /// Reprorting to iOS the load is finished
        /// </summary>
        event Delegates.LoadingWebPageCompletedDel OnLoadPageCompleted;

        /// <summary>
        /// Close and LoadPage are synchronous; completion is reported through the events above.
        /// </summary>
        void Close ();
		void LoadPage (string url);
	}
}
