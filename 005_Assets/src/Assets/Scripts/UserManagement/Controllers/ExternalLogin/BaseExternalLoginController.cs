/*
 * Base for provider-specific external login. Subclasses state which runtime platforms they serve
 * and start a login for a user id. They report the result through LoginComplete or LoginFailed,
 * which raise the matching events with this controller as sender. LoginFailed also writes the
 * message to the log.
 */
using System;
using CalraTo.UserManagement.Enums;
using CalraTo.UserManagement.Models.ExternalLogin;
using UnityEngine;

namespace CalraTo.UserManagement.Controllers.ExternalLogin
{
    public abstract class BaseExternalLoginController
    {
	    #region Events

	    public virtual event EventHandler<ExternalLoginDataModel> OnLoginCompleted;
        public virtual event EventHandler<string> OnLoginFailed;

        #endregion
        #region Public variables

        /// <summary>
        /// Set at construction; subclasses put its name into the login request they build.
        /// </summary>
        public ProviderTypes Provider;

		#endregion

		#region Constructor

		public BaseExternalLoginController(ProviderTypes provider)
		{
			Provider = provider;
		}

		#endregion

		#region Validation

		public abstract bool IsForPlatform(RuntimePlatform platform);

		#endregion

		#region Public Func

		public abstract void Login(string userId);

        #endregion

		#region Protected Func

		public virtual void LoginComplete(ExternalLoginDataModel loginData)
        {
	        OnLoginCompleted?.Invoke(this, loginData);
        }

        public virtual void LoginFailed(string message)
        {
			Debug.LogFormat("External login failed: " + message);
            OnLoginFailed?.Invoke(this, message);
        }

		#endregion
	}
}
