/*
 * Adapts the single MobileWebViewBehaviour in the scene to IWebView. The constructor reuses an
 * existing behaviour or creates one on a GameObject marked to survive scene loads. It then
 * forwards the behaviour's load-finished and native-close events as its own. Page loading and
 * closing are passed straight through.
 */
using DependencyInjectionFramework;
using UnityEngine;

namespace CalraTo.Utils.WebView
{
	public class MobileWebView : BaseInjectableObject, IWebView
	{
		public event Delegates.LoadingWebPageCompletedDel OnLoadPageCompleted;
		public event System.Action OnNativeWebViewClosed;

		#region Properties

		MobileWebViewBehaviour m_MobileWebViewBehaviour { get; }

		#endregion


		#region Construtors

		public MobileWebView()
		{
			// Every MobileWebView shares the same behaviour, and only a newly created one is
			// initialized here.
			m_MobileWebViewBehaviour = Object.FindObjectOfType<MobileWebViewBehaviour>();

			if (m_MobileWebViewBehaviour == null)
			{
				GameObject webViewRoot = new GameObject("MobileWebViewBehaviour");

				webViewRoot.AddComponent<DontDestroyOnLoad>();

				m_MobileWebViewBehaviour = webViewRoot.AddComponent<MobileWebViewBehaviour>();

				m_MobileWebViewBehaviour.Initialzie();
			}

			// Each instance subscribes, so with several instances, each forwards every event.
			m_MobileWebViewBehaviour.OnLoadCompleted += HandleMobileWebViewBehaviour_OnLoadCompleted;
			m_MobileWebViewBehaviour.OnNativeClosed += HandleMobileWebViewBehaviour_OnNativeClosed;
		}


		#endregion


		#region Response Methods

		void HandleMobileWebViewBehaviour_OnNativeClosed()
		{
			OnNativeWebViewClosed?.Invoke();
		}

		private void HandleMobileWebViewBehaviour_OnLoadCompleted(int statusCode, string url)
		{
			OnLoadPageCompleted?.Invoke(statusCode, url);
		}

		#endregion

		#region Public methods

		public void LoadPage(string url)
		{
			m_MobileWebViewBehaviour.LoadPage(url);
		}

		public void Close()
		{
			m_MobileWebViewBehaviour.Close();
		}

		#endregion

	}
}
