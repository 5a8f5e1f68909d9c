/*
 * Handles user login, logout and session restore. An online login fetches OAuth tokens from the
 * API, merges them into the locally stored user record, loads the user info and saves the record.
 * It then sets ActiveUser, registers the device and raises OnUserLoggedIn. When no token comes
 * back and the HTTP service reports offline, the password is checked against the copy in the local
 * database instead. External provider logins run through controllers registered in OnInitialized,
 * and their completion events feed the same private LoginUserAsync path. InitializeDependencies
 * has to run before OnInitialized, because OnInitialized reads m_PathManager and
 * m_SettingsController.
 */
using DependencyInjectionFramework;
using CalraTo.Api;
using CalraTo.Assets.Scripts.UserManagement.Models;
using CalraTo.Data;
using CalraTo.DeviceManagement;
using CalraTo.FileManagement;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.SettingsManagement;
using CalraTo.UserManagement.Controllers.ExternalLogin;
using CalraTo.UserManagement.Enums;
using CalraTo.UserManagement.Models;
using CalraTo.UserManagement.Models.ExternalLogin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.UserManagement
{
	public class UserManager : BaseInjectingObject, IUserManager
	{
		#region Properties

		/// <summary>
		/// Raised after every successful online, offline, stored-id and external login, with
		/// ActiveUser as the argument.
		/// </summary>
		public event EventHandler<CalraToUserModel> OnUserLoggedIn;

		/// <summary>
		/// Raised only by LogoutActiveUser when throwEvent is true; the logouts that follow a
		/// failed token refresh pass false, so subscribers are not told about them.
		/// </summary>
		public event EventHandler<CalraToUserModel> OnUserLoggedOut;

		/// <summary>
		/// Raised for each external provider attempt, carrying either success or a localized
		/// failure message.
		/// </summary>
		public event EventHandler<LoginResponseArgs> OnExternalLoginCompleted;

		/// <summary>
		/// Null while nobody is logged in; LogoutActiveUser clears it, including the logout inside
		/// a failed token refresh.
		/// </summary>
		public CalraToUserModel ActiveUser { get; private set; }


		IApiManager m_ApiManager { get; set; }

		IHttpService m_HttpService { get; set; }

		IPathManager m_PathManager { get; set; }

		CalraToDbContext m_DbContext { get; set; }


		ISettingsController m_SettingsController { get; set; }


		ILocalizationController m_LocalizationController { get; set; }

		IDeviceController m_DeviceController { get; set; }


		public bool IsAuthorized
		{
			// Returns false when there is no active user, so callers need no separate null check.
			get { return ActiveUser != null && ActiveUser.IsAuthorized; }
		}


		/// <summary>
		/// Filled once in OnInitialized; ExternalLogin picks the first entry that matches both the
		/// running platform and the provider.
		/// </summary>
		List<BaseExternalLoginController> m_ExternalLoginControllers { get; }

		#endregion


		#region Constructors

		public UserManager()
			: base()
		{
			m_ExternalLoginControllers = new List<BaseExternalLoginController>();
		}

		#endregion

		#region Public methods

		public override void OnInitialized()
		{
			// Both a Windows and a mobile controller are registered for each provider;
			// ExternalLogin filters them by platform at call time.
			RegisterExternalLoginController(new WindowsExternalLoginController(ProviderTypes.PIPEDRIVE, m_PathManager.RootFolderPath));
			RegisterExternalLoginController(new WindowsExternalLoginController(ProviderTypes.SALESFORCE, m_PathManager.RootFolderPath));
			RegisterExternalLoginController(new MobileExternalLoginController(ProviderTypes.PIPEDRIVE));
			RegisterExternalLoginController(new MobileExternalLoginController(ProviderTypes.SALESFORCE));

			// Keeps the stored language of the active user in step with the settings.
			m_SettingsController.LanguageSettingsChanged += HandleOnLanguageSettingsChanged;
		}

		public override void InitializeDependencies()
		{
			// The types must be injected before the Dependencies lookups below can resolve them.
			InjectDependencies<IApiManager, CalraToDbContext, IHttpService, IPathManager, ISettingsController, ILocalizationController, IDeviceController>();

			m_ApiManager = Dependencies<IApiManager>();
			m_DbContext = Dependencies<CalraToDbContext>();
			m_HttpService = Dependencies<IHttpService>();
			m_PathManager = Dependencies<IPathManager>();

			m_SettingsController = Dependencies<ISettingsController>();
			m_LocalizationController = Dependencies<ILocalizationController>();
			m_DeviceController = Dependencies<IDeviceController>();
		}

		public async Task<LoginResponseArgs> LoginUserAsync(string username, string password, bool keepMe)
		{
			// Sends the device identifier along with the credentials.
			var oauth = await m_ApiManager.GetOAuthDataAsync(username, password, GetUniqueUserID());

			// A null token result counts as failure, and being offline is what separates "try the
			// local copy" from "show the login error".
			if (oauth == null)
			{
				if (!m_HttpService.IsOnline)
				{
					return await OfflineLoginUserAsync(username, password, keepMe);
				}

				return new LoginResponseArgs() { SuccesfullyLoggedIn = false, ErrorMessage = m_LocalizationController.GetLocalizationText("message_login_error_text") };
			}

			// Reuses any local record for this account, so its LoginData, LocalUserId and language
			// survive the new tokens.
			var userModel = await m_DbContext.GetUserByIdAsync(oauth.account_id);

			if (userModel == null)
			{
				userModel = new CalraToUserModel();

				userModel.SetDefaultLanguage();
			}

			userModel.AccessToken = oauth.access_token;
			userModel.RefreshToken = oauth.refresh_token;

			// Example: with expires_in 3600, the tokens count as expired one hour after this UTC
			// moment, which TryLoginUserByIdAsync compares against.
			userModel.Expired = DateTime.UtcNow + TimeSpan.FromSeconds(oauth.expires_in);

			return await LoginUserAsync(userModel, username, password, keepMe);
		}

		/// <summary>
		/// Shared by password login, the password fallback in token refresh and external login;
		/// external login passes an empty username and password.
		/// </summary>
		async Task<LoginResponseArgs> LoginUserAsync(CalraToUserModel userModel, string username = "", string password = "", bool keepMe = true)
		{
			// On failure it returns before the database or ActiveUser are touched.
			var userInfo = await m_ApiManager.GetAuthorizedUserInfoAsync(userModel.AccessToken);

			if (userInfo == null)
			{
				return new LoginResponseArgs() { SuccesfullyLoggedIn = false, ErrorMessage = m_LocalizationController.GetLocalizationText("message_login_error_user_info") };
			}

			if (userModel.LoginData == null)
			{
				userModel.LoginData = new LoginDataModel(userInfo);

				userModel.LoginData.ID = userInfo.Id;
				// With no username, as in external login, the account email becomes the stored
				// user name.
				userModel.LoginData.UserName = string.IsNullOrEmpty(username) ? userInfo.Email : username;
				userModel.LoginData.Password = password;
				userModel.LoginData.KeepMe = true;

				userModel.LoginDataId = userModel.LoginData.ID;
			}
			else
			{
				userModel.LoginData.Update(userInfo);

				// An empty password, as from external login, keeps the stored one, so offline
				// login keeps working.
				if (!string.IsNullOrEmpty(password))
					userModel.LoginData.Password = password;
			}

			// Applies the caller's keepMe in both branches, replacing the value set while creating
			// LoginData.
			userModel.LoginData.KeepMe = keepMe;

			// A LocalUserId of 0 means the record has no local row yet; looking it up by server
			// user id avoids a duplicate row and carries over the existing language and local id.
			if (userModel.LocalUserId == 0)
			{
				CalraToUserModel existingUser = await m_DbContext.GetUserByIdAsync(userInfo.Id);

				if (existingUser == null)
				{
					userModel = await m_DbContext.InserUserAsync(userModel);
				}
				else
				{
					userModel.LanguageIso = existingUser.LanguageIso;
					userModel.LocalUserId = existingUser.LocalUserId;

					await m_DbContext.UpdateUserAsync(userModel);
				}
			}
			else
			{
				await m_DbContext.UpdateUserAsync(userModel);
			}

			// ActiveUser is set only after the record is saved; device registration and the login
			// event follow in that order.
			ActiveUser = userModel;

			await RegisterDeviceAsync();

			OnUserLoggedIn?.Invoke(this, ActiveUser);

			return new LoginResponseArgs() { SuccesfullyLoggedIn = true };
		}

		/// <summary>
		/// Offline login checks the given password against the one stored in LoginData, and the
		/// error message tells an unknown username apart from a wrong password.
		/// </summary>
		async Task<LoginResponseArgs> OfflineLoginUserAsync(string username, string password, bool keepMe)
		{
			CalraToUserModel userModel = await m_DbContext.GetUserByUsernameAsync(username);

			// An empty password is always rejected, even if the stored password is empty too.
			if (userModel != null && !string.IsNullOrEmpty(password) && userModel.LoginData.Password == password)
			{
				ActiveUser = userModel;

				ActiveUser.LoginData.KeepMe = keepMe;

				await m_DbContext.UpdateUserAsync(ActiveUser);

				await RegisterDeviceAsync();

				OnUserLoggedIn?.Invoke(this, ActiveUser);

				return new LoginResponseArgs() { SuccesfullyLoggedIn = true };
			}

			return new LoginResponseArgs() { SuccesfullyLoggedIn = false, ErrorMessage = m_LocalizationController.GetLocalizationText(userModel == null ? "message_login_error_first_login" : "message_login_error_text") };
		}

		public string GetUniqueUserID()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		/// <summary>
		/// Restores a stored user without credentials and refreshes the tokens when they have
		/// expired.
		/// </summary>
		public async Task<LoginResponseArgs> TryLoginUserByIdAsync(int userId)
		{
			LoginResponseArgs response = new LoginResponseArgs();

			CalraToUserModel user = await m_DbContext.GetUserByIdAsync(userId);

			if (user != null)
			{

				// ActiveUser is set before the refresh because RefreshTokensAsync may clear it by
				// logging out.
				ActiveUser = user;
				response.SuccesfullyLoggedIn = true;

				// Tokens count as expired from the exact Expired moment onward.
				if (DateTime.UtcNow >= user.Expired)
				{
					await RefreshTokensAsync(user);
				}

				// LogoutActiveUser clears ActiveUser before its first await, so a logout during
				// the refresh is already visible here.
				if (ActiveUser == null)
				{
					response.SuccesfullyLoggedIn = false;
					response.ErrorMessage = m_LocalizationController.GetLocalizationText("message_login_credentails_expired");

					return response;
				}

				await RegisterDeviceAsync();

				OnUserLoggedIn?.Invoke(this, ActiveUser);
			}
			else
			{
				response.SuccesfullyLoggedIn = false;
				response.ErrorMessage = m_LocalizationController.GetLocalizationText("message_login_error_user_not_found");
			}

			return response;
		}

		/// <summary>
		/// Tries the refresh token first, then a password login using the stored Email and
		/// Password. If both fail while online, the user is logged out without an event; while
		/// offline, the user stays active with expired tokens.
		/// </summary>
		async Task RefreshTokensAsync(CalraToUserModel user)
		{
			var oauth = await m_ApiManager.GetOAuthDataAsync(user.RefreshToken, GetUniqueUserID());

			if (oauth != null)
			{
				user.AccessToken = oauth.access_token;
				user.RefreshToken = oauth.refresh_token;

				user.Expired = DateTime.UtcNow + TimeSpan.FromSeconds(oauth.expires_in);

				await m_DbContext.UpdateUserAsync(user);

				ActiveUser = user;

				Debug.Log("User tokens refreshed.");
			}
			else
			{
				if (!string.IsNullOrEmpty(user.LoginData.Email) && !string.IsNullOrEmpty(user.LoginData.Password))
				{
					Debug.Log("Invalid refresh token. Logging user by password");

					// A successful password login replaces ActiveUser with the freshly loaded
					// record.
					if (!(await LoginUserAsync(user.LoginData.Email, user.LoginData.Password, true)).SuccesfullyLoggedIn && m_HttpService.IsOnline)
					{
						LogoutActiveUser(false);
					}
				}
				else if (m_HttpService.IsOnline)
				{
					Debug.LogError("Refresh token is expired. Logging out user.");

					LogoutActiveUser(false);
				}
			}
		}

		/// <summary>
		/// Expects an active user. Because the method is async void, ActiveUser is cleared at once,
		/// but the database write finishes later and callers cannot await it.
		/// </summary>
		public async void LogoutActiveUser(bool throwEvent = true)
		{
			var logoutUser = ActiveUser;

			ActiveUser = null;

			logoutUser.LoginData.KeepMe = false;

			await m_DbContext.UpdateUserAsync(logoutUser);

			if (throwEvent)
			{
				OnUserLoggedOut?.Invoke(this, logoutUser);
			}
		}

		public async Task<ChangePasswordResultModel> TryChangePasswordAsync(string oldPassword, string newPassword)
		{
			// Checked locally before any server call; for example "abc12" (5 characters) returns
			// WRONG_NEW_PASS.
			if (newPassword.Length < 6)
			{
				return new ChangePasswordResultModel(ChangePasswordResult.WRONG_NEW_PASS);
			}

			// The old password is compared with the locally stored copy; a mismatch returns
			// WRONG_OLD_PASS without contacting the server.
			if (oldPassword == ActiveUser.LoginData.Password)
			{
				ChangePasswordServerResponseModel response = await m_ApiManager.ChangePasswordAsync(new ChangePasswordServerModel() { IdAccount = ActiveUser.LoginData.ID, OldPassword = oldPassword, Password = newPassword }, ActiveUser.AccessToken);

				if (response.IsSuccess)
				{
					ActiveUser.LoginData.Password = newPassword;

					await m_DbContext.UpdateUserAsync(ActiveUser);

					return new ChangePasswordResultModel(ChangePasswordResult.SUCESS);
				}
				else if (response.ModelState != null && response.ModelState.ContainsKey("Password") && response.ModelState["Password"][0] == "Incorrect password.")
				{
					// The server's own rejection of the old password is mapped to the same result
					// as the local mismatch; every other failure becomes SERVER_ERROR with the
					// server message, or an empty string.
					return new ChangePasswordResultModel(ChangePasswordResult.WRONG_OLD_PASS);
				}

				return new ChangePasswordResultModel(ChangePasswordResult.SERVER_ERROR, response.Message ?? "");
			}

			return new ChangePasswordResultModel(ChangePasswordResult.WRONG_OLD_PASS);
		}

		/// <summary>
		/// Language changes made while nobody is logged in are not stored on any user.
		/// </summary>
		async void HandleOnLanguageSettingsChanged(object sender, string languageIso)
		{
			if (ActiveUser != null)
			{
				ActiveUser.LanguageIso = languageIso;
				await m_DbContext.UpdateUserAsync(ActiveUser);
			}
		}

		async Task RegisterDeviceAsync()
		{
			// The returned device is not used; only the call's side effects matter here.
			await m_DeviceController.GetRegisteredDeviceAsync();
		}

		#endregion


		#region External Login

		public void ExternalLogin(ProviderTypes providerType)
		{
			// If no controller matches the platform and provider, nothing happens and no
			// OnExternalLoginCompleted event is raised.
			BaseExternalLoginController loginController = m_ExternalLoginControllers?.FirstOrDefault(x => x.IsForPlatform(Application.platform) && x.Provider == providerType);

			if (loginController != null)
			{
				loginController.Login(GetUniqueUserID());
			}
		}

		void RegisterExternalLoginController(BaseExternalLoginController controller)
		{
			controller.OnLoginCompleted += HandleOnExternalLoginCompletedAsync;

			controller.OnLoginFailed += HanldeOnExternalLoginFailed;

			m_ExternalLoginControllers.Add(controller);
		}

		void HanldeOnExternalLoginFailed(object sender, string error)
		{
			LoginResponseArgs response = new LoginResponseArgs();
			response.SuccesfullyLoggedIn = false;
			// The controller's error text is replaced by a generic localized message.
			response.ErrorMessage = m_LocalizationController.GetLocalizationText("txt_external_login_failed");

			OnExternalLoginCompleted?.Invoke(this, response);
		}

		/// <summary>
		/// Builds a new user model from the provider tokens; LoginUserAsync then fills in LoginData
		/// and matches any existing local row by server user id.
		/// </summary>
		async void HandleOnExternalLoginCompletedAsync(object sender, ExternalLoginDataModel e)
		{
			CalraToUserModel user = new CalraToUserModel();

			user.SetDefaultLanguage();

			user.AccessToken = e.AccessToken;
			user.RefreshToken = e.RefreshToken;

			user.Expired = DateTime.UtcNow + TimeSpan.FromSeconds(e.ExpiresIn);

			LoginResponseArgs response = await LoginUserAsync(user, "", "", true);

			OnExternalLoginCompleted?.Invoke(this, response);
		}

		#endregion
	}
}
