using DependencyInjectionFramework;
using CalraTo.Utils.WebView;
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Utils.WebView
{
	/// <summary>
	/// Opens pages by handing the URL to the operating system's default handler through shell
	/// execute. The injected IWebView is looked up after initialization, and Dispose drops that
	/// reference.
	/// </summary>
	public class WebViewController : BaseInjectingObject, IWebViewController, IDisposable
	{
		#region properties

		IWebView m_WebView { get; set; }

		#endregion


		#region Public methods

		public override void InitializeDependencies()
		{
			InjectDependencies<IWebView>();
		}

		public override void OnInitialized()
		{
			base.OnInitialized();

			m_WebView = Dependencies<IWebView>();
		}

		public void LoadPage(string url)
		{
			Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
		}
		public void Dispose()
		{
			m_WebView = null;
		}

		#endregion

	}
}
