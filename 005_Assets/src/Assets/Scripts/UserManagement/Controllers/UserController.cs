/*
 * Links the login view and the user manager to scene navigation. Credentials or a provider choice
 * from the registered view are passed to the user manager. Password, remembered-id and external
 * logins all end in HandleLoginResponseAsync, which either raises OnLoginSuccess and loads the
 * home scene or raises OnLoginError. At startup it can log in the user remembered in app settings,
 * loading those settings first when needed. Logout clears that id, saves the settings and returns
 * to the login scene.
 */
using System;
using DependencyInjectionFramework;
using CalraTo.SceneManagement;
using CalraTo.UserManagement.EventArgs;
using CalraTo.UserManagement.Enums;
using CalraTo.UserManagement.Models;
using CalraTo.UserManagement.Views;
using CalraTo.App;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.UserManagement.Controllers
{
	public class UserController : BaseInjectingObject, IUserController
    {
        #region Events

        public event EventHandler<LoginResponseArgs> OnLoginSuccess ;
        public event EventHandler<LoginResponseArgs> OnLoginError;

		#endregion

		#region Private variables

		/// <summary>
		/// Only one view is tracked. Registering a new view without unregistering the old one
		/// leaves the old view's handlers attached.
		/// </summary>
		private LoginView m_LoginView { get; set; }

		#endregion
		#region Public variables

		public IUserManager UserManager { get; private set; }

		#endregion

		#region CachedVariables
		private ISceneManager m_SceneManager { get; set; }

		#endregion

		#region BaseInjectingObject

		public override void InitializeDependencies()
		{
			InjectDependencies<IUserManager, ISceneManager>();
			UserManager = Dependencies<IUserManager>(); 
			m_SceneManager = Dependencies<ISceneManager>();
		}

		/// <summary>
		/// Needs UserManager from InitializeDependencies. The anonymous handler cannot be removed
		/// later, and it routes external results through the same path as password logins.
		/// </summary>
		public override void OnInitialized()
		{
			UserManager.OnExternalLoginCompleted += async (s, e) => await HandleLoginResponseAsync(e) ;
		}

		#endregion

		#region LoginManager

		public void RegisterLoginView(LoginView view)
		{
			m_LoginView = view;
			m_LoginView.OnLoginButtonPressed += Handle_View_OnLoginButtonPressedAsync;
			m_LoginView.OnExternalLogin += Handle_View_OnExternalLogin;
		}

		public void UnRegisterLoginView()
		{
			if (m_LoginView != null)
			{
				m_LoginView.OnLoginButtonPressed -= Handle_View_OnLoginButtonPressedAsync;
				m_LoginView.OnExternalLogin -= Handle_View_OnExternalLogin;
				m_LoginView = null;
			}
		}

		public async Task TryLoginRemeberdUserAsync()
		{
			if (CalraToApp.AppSettings == null)
			{
				await CalraToApp.Instance.AppSettingsController.LoadAppSettingsAsync() ;
			}

			// With null settings the lifted comparison is false. Any KeepUserID below 0, such as
			// the -1 written at logout, counts as no remembered user.
			if ( CalraToApp.AppSettings?.KeepUserID >= 0)
			{
				Debug.Log($"[{GetType().Name}]: Logging remembered user id: {CalraToApp.AppSettings.KeepUserID}");
				await LoginRemeberdUserAsync(CalraToApp.AppSettings.KeepUserID) ;
			}
            else
            {
				Debug.Log($"[{GetType().Name}]: No remembered user to login. {CalraToApp.AppSettings == null}") ;
            }
		}

		public async Task LogoutActiveUserAsync()
		{
			UserManager.LogoutActiveUser(true);
			// -1 makes TryLoginRemeberdUserAsync skip the automatic login on the next start.
			CalraToApp.AppSettings.KeepUserID = -1;
			await CalraToApp.Instance?.AppSettingsController.SaveAppSettingsAsync();
			await m_SceneManager.LoadSceneAsync("LoginScreen");
		}

		#endregion

		#region Handle view events

		private async void Handle_View_OnLoginButtonPressedAsync(object sender, LoginEventArgs e)
		{
			await LoginUserAsync(e);
		}

		private void Handle_View_OnExternalLogin(object sender, ProviderTypes e)
		{
			UserManager.ExternalLogin(e);
		}

		#endregion

		#region Internal Func

		private async Task LoginUserAsync(LoginEventArgs e)
		{
			LoginResponseArgs loggedIn = await UserManager.LoginUserAsync(e.Username, e.Password, e.KeepMe);
			await HandleLoginResponseAsync(loggedIn);
		}

		private async Task LoginRemeberdUserAsync(int userId)
		{
			LoginResponseArgs response = await UserManager.TryLoginUserByIdAsync(userId);
			await HandleLoginResponseAsync(response);
		}

		private async Task HandleLoginResponseAsync(LoginResponseArgs loggedIn)
		{
			// The success event fires before the home scene starts loading.
			if (loggedIn.SuccesfullyLoggedIn)
			{
				OnLoginSuccess?.Invoke(this, loggedIn);
				await m_SceneManager?.LoadSceneAsync("HomeScreen");
			}
			else
			{
                OnLoginError?.Invoke(this, loggedIn) ;
			}
		}

		/// <summary>
		/// Starts an external login without going through the view. It does nothing while
		/// UserManager is still unset.
		/// </summary>
		public void ExternalLogin(ProviderTypes provider)
		{
			UserManager?.ExternalLogin(provider);
		}

		#endregion
	}
}
