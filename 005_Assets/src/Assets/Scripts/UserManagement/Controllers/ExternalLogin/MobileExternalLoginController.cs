/*
 * Runs external provider login on iOS and Android inside an injected web view. Login builds the
 * provider URL with the user id as client id, subscribes to page-load and window-closed events,
 * then loads the page. Each loaded page is compared with the success and failure URL prefixes. A
 * success URL is split on '&' into an access token, an optional refresh token and an expiry, which
 * go to LoginComplete. A failure reason, a non-200 load or the user closing the window goes to
 * LoginFailed. Each path that ends the attempt removes both handlers.
 */
using System;
using DependencyInjectionFramework;
using Newtonsoft.Json;
using CalraTo.UserManagement.Enums;
using CalraTo.UserManagement.Models.ExternalLogin;
using CalraTo.Utils;
using CalraTo.Utils.WebView;
using UnityEngine;

namespace CalraTo.UserManagement.Controllers.ExternalLogin
{
    public class MobileExternalLoginController : BaseExternalLoginController
    {
	    /// <summary>
	    /// Root of the login endpoints, resolved through the API manager.
	    /// </summary>
	    private static readonly string ROOT_URL = CalraTo.Api.ApiManager.ServerUrl("https://app.example/");
	    /// <summary>
	    /// Keys removed from each query piece to leave only its value.
	    /// </summary>
	    private const string ACCES_TOKEN_URL_PARAMETER = "accessToken=";
	    private const string REFRESH_TOKEN_URL_PARAMETER = "refreshToken=";
	    private const string EXPIRES_URL_PARAMETER = "expires_in=";
	    private const string FAILURE_REASON = "reason=";

        #region Private variables

        private readonly string m_LoginSuccessUrl;
        private readonly string m_LoginFailedUrl;
        private readonly string m_LoginUrl;

        private IWebView m_MobileWebView { get; }
		#endregion

		#region Constructor

		public MobileExternalLoginController(ProviderTypes provider) : base(provider)
        {
	        // This prefix already ends with the access token key, so after it is removed the
	        // remaining text starts with the token value itself.
	        m_LoginSuccessUrl = $"{ROOT_URL}Account/ExternalLoginSuccess?accessToken=";
	        m_LoginFailedUrl = $"{ROOT_URL}Account/ExternalLoginFailure?reason=";
	        // The provider name is lowercased and then given a capital first letter, so an enum
	        // name in all capitals appears with only its first letter capitalized.
	        m_LoginUrl = $"{ROOT_URL}Account/ExternalLogin?provider={StringUtils.FirstCharToUpper(Provider.ToString().ToLower())}&clientId=";

            m_MobileWebView = DependencyInjectionService.GetService<IWebView>();
		}

		#endregion

		#region Validation

		public override bool IsForPlatform(RuntimePlatform platform)
        {
            return platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android;
        }

		#endregion

		#region Public Func

		public override void Login(string userId)
        {
            string url = m_LoginUrl + userId;
            // Handlers are added on every call and removed only on the ending paths. A second
            // Login before the first ends would attach them twice.
            m_MobileWebView.OnLoadPageCompleted += HandleMobileWebView_OnLoadPageCompleted;
            m_MobileWebView.OnNativeWebViewClosed += HandleMobileWebView_OnNativeWebViewClosed;
            m_MobileWebView.LoadPage(url);
        }

		#endregion

		#region WebView events

        private void HandleMobileWebView_OnNativeWebViewClosed()
        {
	        m_MobileWebView.OnLoadPageCompleted -= HandleMobileWebView_OnLoadPageCompleted;
	        m_MobileWebView.OnNativeWebViewClosed -= HandleMobileWebView_OnNativeWebViewClosed;
            LoginFailed("External login window closed.");
		}

        private void HandleMobileWebView_OnLoadPageCompleted(int statusCode, string url)
        {
            // A 200 page matching neither prefix is only logged. The handlers stay attached and
            // wait for the next page load.
            if (statusCode == 200)
            {
                if (url.StartsWith(m_LoginSuccessUrl))
                {
	                Debug.LogError("CORRECT URL");
                    HandleOnSuccesURL(url);
                    m_MobileWebView.Close();
                    m_MobileWebView.OnLoadPageCompleted -= HandleMobileWebView_OnLoadPageCompleted;
                    m_MobileWebView.OnNativeWebViewClosed -= HandleMobileWebView_OnNativeWebViewClosed;
                    return;
                }


                if (url.StartsWith(m_LoginFailedUrl))
                {
                    HandleOnFailedURL(url);
                    m_MobileWebView.Close();
                    m_MobileWebView.OnLoadPageCompleted -= HandleMobileWebView_OnLoadPageCompleted;
                    m_MobileWebView.OnNativeWebViewClosed -= HandleMobileWebView_OnNativeWebViewClosed;
                    return;
                }
	            Debug.LogError( "NOT CORRECT URL: " + url);
                return;
            }
            LoginFailed("URL nenactena");
            m_MobileWebView.Close();
            m_MobileWebView.OnLoadPageCompleted -= HandleMobileWebView_OnLoadPageCompleted;
            m_MobileWebView.OnNativeWebViewClosed -= HandleMobileWebView_OnNativeWebViewClosed;
        }

        /// <summary>
        /// Values are read by position, not by key. For example,
        /// "...Success?accessToken=abc&amp;expires_in=3600" leaves "abc&amp;expires_in=3600" and
        /// gives token "abc" and expiry 3600. With "abc&amp;refreshToken=def&amp;expires_in=3600"
        /// the middle piece becomes the refresh token. int.Parse throws FormatException when the
        /// expiry is not an integer.
        /// </summary>
        private void HandleOnSuccesURL(string url)
        {
            string cutUrlFrom = url.Replace(m_LoginSuccessUrl, "");
	        string [] parameters = cutUrlFrom.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
	        if (parameters.Length == 2)
	        {
				string accessToken = "";
		        int expires = 0;

		        accessToken = parameters[0].Replace(ACCES_TOKEN_URL_PARAMETER, "");
		        expires = int.Parse(parameters[1].Replace(EXPIRES_URL_PARAMETER, ""));

		        LoginComplete(new ExternalLoginDataModel
		        {
			        AccessToken = accessToken,
			        ExpiresIn = expires
		        });
		        return;
	        }

	        if (parameters.Length == 3)
	        {
				string accessToken = "";
		        string refreshToken = "";
		        int expires = 0;

		        accessToken = parameters[0].Replace(ACCES_TOKEN_URL_PARAMETER, "");
		        refreshToken = parameters[1].Replace(REFRESH_TOKEN_URL_PARAMETER, "");
		        expires = int.Parse(parameters[2].Replace(EXPIRES_URL_PARAMETER, ""));

		        LoginComplete(new ExternalLoginDataModel
		        {
			        AccessToken = accessToken,
			        RefreshToken = refreshToken,
			        ExpiresIn = expires
		        });
		        return;
	        }

	        // Any other piece count, such as a token with no expiry, ends in LoginFailed with this
	        // message.
	        string message = "URL po prihlaseni pres OAuth neobsahuje stanoveny pocet parametru";
	        Debug.LogError(message);
	        LoginFailed(message);
        }

        /// <summary>
        /// The failure prefix already includes the reason key, so the first '&amp;' piece is the
        /// reason itself. An empty remainder leaves the split array empty, and indexing it throws.
        /// </summary>
        private void HandleOnFailedURL(string url)
        {
	        string urlClean = url.Replace(m_LoginFailedUrl, "");
			string[] splitUrl = urlClean.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
	        string reason = splitUrl[0].Replace(FAILURE_REASON, "");
            LoginFailed(reason);
		}

		#endregion
	}
}
