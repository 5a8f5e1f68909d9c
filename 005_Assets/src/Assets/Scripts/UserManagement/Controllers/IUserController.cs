/*
 * Injectable login flow: a login view registers and unregisters, and login success and error
 * events fire. Remembered users can be logged back in, and the active user can be logged out.
 */
using DependencyInjectionFramework;
using System;
using System.Threading.Tasks;
using UnityEngine;
using CalraTo.UserManagement.Models;
using CalraTo.UserManagement.Views;

namespace CalraTo.UserManagement.Controllers
{
	public interface IUserController : IInjectable
	{
		IUserManager UserManager { get; }

		event EventHandler<LoginResponseArgs> OnLoginError;

		event EventHandler<LoginResponseArgs> OnLoginSuccess;
		Task LogoutActiveUserAsync();

		void RegisterLoginView (LoginView view);
		Task TryLoginRemeberdUserAsync();
		void UnRegisterLoginView();
	}
}
