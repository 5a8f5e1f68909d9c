/*
 * Owns a UniWebView component on its GameObject, shown full screen. Initialzie creates it, clears
 * cookies and hooks the page-finished and should-close events. LoadPage recreates the view after
 * Close, which hides the view, clears its cache, destroys it and unhooks the events.
 */
using UnityEngine;

namespace CalraTo.Utils.WebView
{
	public class MobileWebViewBehaviour : MonoBehaviour
	{
		#region Properties


		UniWebView m_WebView { get; set; }

		#endregion


		#region Events

		public event Delegates.LoadingWebPageCompletedDel OnLoadCompleted;

		public event System.Action OnNativeClosed;

		#endregion

		#region Public methods

		public void Initialzie()
		{
			// Event handlers are attached only when the component is created here; a UniWebView
			// that is already present gets no subscriptions.
			m_WebView = GetComponent<UniWebView>();

			if (m_WebView == null)
			{
				m_WebView = gameObject.AddComponent<UniWebView>();
				m_WebView.Frame = new Rect(0, 0, Screen.width, Screen.height);

				UniWebView.ClearCookies();

				m_WebView.OnPageFinished += HandleOnLoadComplete;

				m_WebView.OnShouldClose += HandleOnNativeClosed;
			}
		}

		public void LoadPage(string url)
		{
			// After Close has nulled the view, the next load builds a new one.
			if (m_WebView == null)
			{
				Initialzie();
			}

			m_WebView.Show(false, UniWebViewTransitionEdge.None, .4f, null);
			m_WebView.Load(url);
		}

		#endregion

		void HandleOnLoadComplete(UniWebView webView, int statusCode, string url)
		{
			// Reports the view's current Url rather than the url argument.
			OnLoadCompleted?.Invoke(statusCode, webView.Url);
		}

		private bool HandleOnNativeClosed(UniWebView webView)
		{
			// Returns true only for its own view, and only then raises OnNativeClosed.
			if (webView == m_WebView)
			{
				OnNativeClosed?.Invoke();
                
				return true;
			}

			return false;
		}


		#region Public methods

		public void Close()
		{
			if (m_WebView == null)
			{
				return;
			}

			m_WebView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
			m_WebView.CleanCache();
			// Unity destroys components at the end of the frame, so the reference stays usable for
			// unsubscribing below.
			Destroy(m_WebView);

			m_WebView.OnPageFinished -= HandleOnLoadComplete;

			m_WebView.OnShouldClose -= HandleOnNativeClosed;

			m_WebView = null;
		}

		#endregion
	}
}
