/*
 * Injectable active-user manager. It logs users in by credentials, by stored user id or through an
 * external provider, logs out and changes passwords. It exposes login and logout events.
 */
using DependencyInjectionFramework;
using System;
using System.Threading.Tasks;
using CalraTo.UserManagement.Enums;
using CalraTo.UserManagement.Models;

namespace CalraTo.UserManagement
{
	public interface IUserManager : IInjectable
	{
		 CalraToUserModel ActiveUser { get; }

		 bool IsAuthorized { get; }
		
		 event EventHandler<CalraToUserModel> OnUserLoggedIn;
		 event EventHandler<LoginResponseArgs> OnExternalLoginCompleted;

		 event EventHandler<CalraToUserModel> OnUserLoggedOut;
		 /// <summary>
		 /// ExternalLogin returns void, so its outcome cannot come back through a return value.
		 /// </summary>
		 void ExternalLogin (ProviderTypes providerType);
		 string GetUniqueUserID ();
		Task<CalraTo.UserManagement.Models.LoginResponseArgs> LoginUserAsync(string username, string password, bool keepMe);
		 void LogoutActiveUser (bool throwEvent = true);
		Task<CalraTo.UserManagement.Models.LoginResponseArgs> TryLoginUserByIdAsync (int userId);
        Task<ChangePasswordResultModel> TryChangePasswordAsync(string oldPassword, string newPassword);
	}
}
