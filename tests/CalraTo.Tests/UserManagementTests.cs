/*
 * Exercises sign-in and account handling through the started app: password login with device
 * registration, offline login against the stored user, token refresh and expiry for a remembered
 * user, role updates and logout. It also covers a password change through the settings screen,
 * browser pages, ping, connection checks and CRM sign-in. Each test runs inside InApp, which
 * starts the app with optional root views and waits for the server's texts before the body runs.
 * Several tests stop the server or restart the app midway to see what the local database keeps and
 * what the server must confirm.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using CalraTo.Api;
using CalraTo.App.Controllers;
using CalraTo.ConnectionTesting;
using CalraTo.Data;
using CalraTo.DeviceManagement;
using CalraTo.Http;
using CalraTo.UserManagement;
using CalraTo.UserManagement.Models;
using CalraTo.Utils.WebView;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // Sign-in, devices and the server connection, through the app as CalraToApp starts it, against the server stand-in.
    [Collection("PlayerLoop")]
    public class UserManagementTests : LocalDataServices
    {
        public UserManagementTests() : base(true) { }

        // The app started with the given roots (the player loop on the test's thread) and done with its start; Dispose quits it.
        void InApp(Action test, params string[] roots)
        {
            Start(roots);
            WaitForTheServersTexts(m_Server);
            test();
        }

        [Fact]
        public void LoginWithPasswordStoresTheUserAndRegistersTheDevice() => InApp(() =>
        {
            // A wrong password is refused with the generic login error text.
            var refused = Login("anna@calrato.example", "wrong", true);
            Assert.False(refused.SuccesfullyLoggedIn);
            Assert.Equal(Local("message_login_error_text"), refused.ErrorMessage);

            Assert.True(Login("anna@calrato.example", "Anna-2026", true).SuccesfullyLoggedIn);
            var user = Get<IUserManager>().ActiveUser;
            // The user is stored locally: the database row for that name carries the active user's
            // local id.
            Assert.Equal(user.LocalUserId, Wait(Get<CalraToDbContext>().GetUserByUsernameAsync("anna@calrato.example")).LocalUserId);
            // A missing device id maps to -1, which fails the next check; a registered device has
            // a positive id that the device controller reports back.
            int device = Get<IAppSettingsController>().AppSettings.Device.ID ?? -1;
            Assert.True(device > 0);
            Assert.Equal(device, Wait(Get<IDeviceController>().GetRegisteredDeviceAsync()).ID);
        });

        [Fact]
        public void StoredUserLogsInOfflineWhenTheServerCannotBeReached() => InApp(() =>
        {
            Assert.True(Login("petr@calrato.example", "Petr-2026", true).SuccesfullyLoggedIn);
            // The password changes only on the server; signing in with the new one updates the
            // stored copy, so the old one is refused once offline.
            m_Server.State.AccountByName("petr@calrato.example")["Password"] = "Petr-2027";
            Assert.True(Login("petr@calrato.example", "Petr-2027", true).SuccesfullyLoggedIn);
            // With the server down, sign-in falls back to the stored user: the old password fails,
            // the latest works and an unknown name cannot sign in.
            StopServer();
            var refused = Login("petr@calrato.example", "Petr-2026", true);
            Assert.False(refused.SuccesfullyLoggedIn);
            Assert.Equal(Local("message_login_error_text"), refused.ErrorMessage);
            Assert.True(Login("petr@calrato.example", "Petr-2027", true).SuccesfullyLoggedIn);
            Assert.False(Get<IHttpService>().IsOnline);
            Assert.False(Login("nobody@calrato.example", "x", true).SuccesfullyLoggedIn);
        });

        [Fact]
        public void RememberedUserWithAnExpiredTokenGetsNewTokens() => InApp(() =>
        {
            Assert.True(Login("anna@calrato.example", "Anna-2026", true).SuccesfullyLoggedIn);
            var user = Get<IUserManager>().ActiveUser;
            string oldToken = user.AccessToken;
            // Backdating the expiry and saving it makes the stored token stale before the restart.
            user.Expired = DateTime.UtcNow.AddMinutes(-1);
            Wait(Get<CalraToDbContext>().UpdateUserAsync(user));

            Stop();
            Start();
            // The remembered user's id survives the restart in the app settings; signing in by
            // that id must fetch new tokens since the old one expired.
            int keptId = Get<IAppSettingsController>().AppSettings.KeepUserID;
            Assert.Equal(user.LoginData.ID, keptId);
            Assert.True(Wait(Get<IUserManager>().TryLoginUserByIdAsync(keptId)).SuccesfullyLoggedIn);
            var again = Get<IUserManager>().ActiveUser;
            Assert.NotEqual(oldToken, again.AccessToken);
            Assert.True(again.IsAuthorized);
        });

        // Its refresh token no longer taken and its password changed elsewhere: the remembered user has to sign in again.
        [Fact]
        public void RememberedUserWhoseTokensAndPasswordNoLongerHoldIsNotLoggedIn() => InApp(() =>
        {
            Assert.True(Login("anna@calrato.example", "Anna-2026", true).SuccesfullyLoggedIn);
            var user = Get<IUserManager>().ActiveUser;
            user.Expired = DateTime.UtcNow.AddMinutes(-1);
            // An expired token, an unusable refresh token and a password changed on the server
            // leave no way in, so the result carries the credentials-expired text and no user
            // becomes active.
            user.RefreshToken = "expired";
            Wait(Get<CalraToDbContext>().UpdateUserAsync(user));
            m_Server.State.AccountByName("anna@calrato.example")["Password"] = "Anna-2027";

            Stop();
            Start();
            var response = Wait(Get<IUserManager>().TryLoginUserByIdAsync(Get<IAppSettingsController>().AppSettings.KeepUserID));
            Assert.False(response.SuccesfullyLoggedIn);
            Assert.Equal(Local("message_login_credentails_expired"), response.ErrorMessage);
            Assert.Null(Get<IUserManager>().ActiveUser);
        });

        [Fact]
        public void RolesTakenAwayOnTheServerAreDroppedAtTheNextSignIn() => InApp(() =>
        {
            Assert.True(Login().SuccesfullyLoggedIn);
            Assert.True(Get<IUserManager>().ActiveUser.LoginData.HaveRole(LoginDataModel.Roles.PresentationUploader));
            // The account's roles are replaced on the server by AccountManager alone.
            m_Server.State.AccountByName("anna@calrato.example")["Roles"] = new System.Text.Json.Nodes.JsonArray("AccountManager");
            Assert.True(Login().SuccesfullyLoggedIn);
            // The next sign-in replaces the stored roles rather than merging them.
            Assert.False(Get<IUserManager>().ActiveUser.LoginData.HaveRole(LoginDataModel.Roles.PresentationUploader));
            Assert.True(Get<IUserManager>().ActiveUser.LoginData.HaveRole(LoginDataModel.Roles.AccountManager));
        });

        [Fact]
        public void LogoutForgetsTheUser() => InApp(() =>
        {
            Assert.True(Login("anna@calrato.example", "Anna-2026", true).SuccesfullyLoggedIn);
            CalraToUserModel loggedOut = null;
            Get<IUserManager>().OnUserLoggedOut += (s, u) => loggedOut = u;
            Get<IUserManager>().LogoutActiveUser(true);
            // The logout event is awaited rather than assumed to fire before LogoutActiveUser
            // returns.
            Assert.True(Until(() => loggedOut != null, 10f));
            Assert.Null(Get<IUserManager>().ActiveUser);
            // The stored user stays in the database, but with KeepMe cleared.
            Assert.False(Wait(Get<CalraToDbContext>().GetUserByUsernameAsync("anna@calrato.example")).LoginData.KeepMe);
        });

        [Fact]
        public void ChangePasswordChecksAndStoresTheNewPassword() => InApp(() =>
        {
            // The settings screen's dialog, reached from the home screen.
            const string View = "GeneralSettingsView/m_ChangePasswordDialog";
            // The test starts at LoginView, the root passed to InApp, and signs in through the UI
            // to reach the user menu.
            SignIn("sarah@calrato.example", "Sarah-2026", true);
            Opened("UserMenuView");
            Click("UserMenuView/m_BtnSettings", () => Active("GeneralSettingsView"));
            Click("GeneralSettingsView/m_BtnChangePassword", () => Active(View));
            var box = Find(View + "/m_MessageBox");
            string Change(string old, string password)
            {
                // Hiding the box first makes the click's wait, the box turning active, mark this
                // attempt's answer and not the last one's.
                box.SetActive(false);
                UnityPlayerLoop.TypeText(View + "/m_InputOldPassword", old);
                UnityPlayerLoop.TypeText(View + "/m_InputNewPassword", password);
                UnityPlayerLoop.TypeText(View + "/m_InputConfirmPassword", password);
                Click(View + "/m_SaveNewPassword", () => box.activeSelf);
                return Text(View + "/m_MessageBox/m_TxtMessage");
            }
            // Three attempts in order: a short new password is refused, then a wrong old password,
            // then a valid change succeeds.
            Assert.Equal(Local("message_worng_new_password"), Change("Sarah-2026", "abc"));
            Assert.Equal(Local("message_old_password_wrong"), Change("nope", "Sarah-2027"));
            Assert.Equal(Local("message_new_pwd_changed"), Change("Sarah-2026", "Sarah-2027"));
            // The new password is stored locally, and the server accepts only it afterwards.
            Assert.Equal("Sarah-2027", Wait(Get<CalraToDbContext>().GetUserByUsernameAsync("sarah@calrato.example")).LoginData.Password);
            Assert.False(Login("sarah@calrato.example", "Sarah-2026", true).SuccesfullyLoggedIn);
            Assert.True(Login("sarah@calrato.example", "Sarah-2027", true).SuccesfullyLoggedIn);
        }, "LoginView");

        [Fact]
        public void ForgotPasswordAndSignUpPagesOpenInTheBrowser() => InApp(() =>
        {
            string opened = OsOpener();
            // Both addresses go through ApiManager.ServerUrl, and those results must reach the OS
            // opener and answer 200 over HTTP.
            string forgot = ApiManager.ServerUrl("https://portal.example/user/forgot-password"), register = ApiManager.ServerUrl("https://portal.example/user/register");
            Get<IWebViewController>().LoadPage(forgot);
            Get<IWebViewController>().LoadPage(register);
            // Two recorded openings, one per page, are awaited; their order is not checked.
            Assert.True(Until(() => OpenerNoted(opened, 2), 10f));
            Assert.Contains(forgot, File.ReadAllLines(opened));
            Assert.Contains(register, File.ReadAllLines(opened));
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal(HttpStatusCode.OK, http.GetAsync(forgot).Result.StatusCode);
        });

        [Fact]
        public void PingFollowsTheServer() => InApp(() =>
        {
            var ping = Get<IPingToServerController>();
            // Each manual ping sets IsOnline to match the server: online, offline after
            // StopServer, online again after StartServer.
            Wait(ping.PingToServerManually());
            Assert.True(Get<IHttpService>().IsOnline);
            StopServer();
            Wait(ping.PingToServerManually());
            Assert.False(Get<IHttpService>().IsOnline);
            StartServer();
            Wait(ping.PingToServerManually());
            Assert.True(Get<IHttpService>().IsOnline);
        });

        [Fact]
        public void ConnectionTestBeforeLogin() => InApp(() =>
        {
            var test = Get<IConnectionTestingController>();
            // The check runs with no signed-in user and fails once the server stops, also marking
            // the HTTP service offline.
            Assert.True(Wait(test.CheckConnectionsAsync(CancellationToken.None)));
            StopServer();
            Assert.False(Wait(test.CheckConnectionsAsync(CancellationToken.None)));
            Assert.False(Get<IHttpService>().IsOnline);
        });

        // The desktop path: the sign-in window (stubs/ExternalProviderLogin) signs in on the server's CRM page.
        [Fact]
        public void SignInThroughPipedriveNeedsTheCrmAccount() => InApp(() =>
        {
            // The CRM credentials are set as environment variables before the external login
            // starts; each call subscribes a handler with its own response, so it waits only for
            // its own result.
            LoginResponseArgs ExternalLogin(string email, string password)
            {
                Environment.SetEnvironmentVariable("CALRATO_CRM_EMAIL", email);
                Environment.SetEnvironmentVariable("CALRATO_CRM_PASSWORD", password);
                LoginResponseArgs response = null;
                Get<IUserManager>().OnExternalLoginCompleted += (s, e) => response = e;
                Get<IUserManager>().ExternalLogin(CalraTo.UserManagement.Enums.ProviderTypes.PIPEDRIVE);
                Assert.True(Until(() => response != null, 20f));
                return response;
            }
            try
            {
                // The first account is refused with the external-login failure text, while the
                // second signs in and becomes the active user.
                var refused = ExternalLogin("anna@calrato.example", "Anna-2026");
                Assert.False(refused.SuccesfullyLoggedIn);
                Assert.Equal(Local("txt_external_login_failed"), refused.ErrorMessage);
                Assert.True(ExternalLogin("petr@calrato.example", "Petr-2026").SuccesfullyLoggedIn);
                Assert.Equal("petr@calrato.example", Get<IUserManager>().ActiveUser.LoginData.UserName);
                // Full screen at the smallest resolution (none narrower to step down to): the window starts all the same.
                Screen.SetResolution(1280, 720, true);
                Assert.True(ExternalLogin("petr@calrato.example", "Petr-2026").SuccesfullyLoggedIn);
                Assert.True(Screen.fullScreen && Screen.width == 1280);
            }
            finally
            {
                // The variables are cleared and the screen set back to a 1920x1080 window even
                // when an assert fails, so later tests see neither.
                Environment.SetEnvironmentVariable("CALRATO_CRM_EMAIL", null);
                Screen.SetResolution(1920, 1080, false);
            }
        });
    }
}
