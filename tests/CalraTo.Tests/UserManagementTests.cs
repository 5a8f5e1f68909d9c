using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CalraTo.Api;
using CalraTo.App.Controllers;
using CalraTo.ConnectionTesting;
using CalraTo.Data;
using CalraTo.DeviceManagement;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.UserManagement;
using CalraTo.UserManagement.Models;
using CalraTo.Utils.WebView;
using CalraToServer;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // Sign-in, devices and the server connection, through the app as CalraToApp starts it, against the server stand-in
    // on one loopback port for the whole run (the code reads CALRATO_SERVER_URL once).
    [Collection("PlayerLoop")]
    public class UserManagementTests : LocalDataServices
    {
        static string s_Server;
        ServerHost m_Server;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void SetServerAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            s_Server = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            Environment.SetEnvironmentVariable("CALRATO_SERVER_URL", s_Server);
        }

        public UserManagementTests() => StartServer();

        public override void Dispose()
        {
            try { base.Dispose(); }
            finally { if (m_Server != null) StopServer(); }
        }

        // The app started with the given roots (the player loop on the test's thread) and done with its start; Dispose quits it.
        void InApp(Action test, params string[] roots)
        {
            Start(roots);
            WaitForTheServersTexts(m_Server);
            test();
        }

        // Off the main thread: the server's own awaits must not queue behind the player loop.
        void StartServer() => m_Server = Task.Run(() => ServerHost.StartAsync(s_Server, ServerHost.DefaultDataFolder)).Result;

        void StopServer() { Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait(); m_Server = null; }

        static T Service<T>() => Get<T>();

        static T Run<T>(Func<Task<T>> action)
        {
            var task = action();
            Assert.True(UnityPlayerLoop.RunUntil(() => task.IsCompleted, 20f));
            return task.GetAwaiter().GetResult();
        }

        static void Run(Func<Task> action) => Run(async () => { await action(); return 0; });

        static LoginResponseArgs Login(string user, string password, bool keepMe = true) =>
            Run(() => Service<IUserManager>().LoginUserAsync(user, password, keepMe));

        [Fact]
        public void LoginWithPasswordStoresTheUserAndRegistersTheDevice() => InApp(() =>
        {
            var refused = Login("anna@calrato.example", "wrong");
            Assert.False(refused.SuccesfullyLoggedIn);
            Assert.Equal(Service<ILocalizationController>().GetLocalizationText("message_login_error_text"), refused.ErrorMessage);

            Assert.True(Login("anna@calrato.example", "Anna-2026").SuccesfullyLoggedIn);
            var user = Service<IUserManager>().ActiveUser;
            Assert.Equal(user.LocalUserId, Run(() => Service<CalraToDbContext>().GetUserByUsernameAsync("anna@calrato.example")).LocalUserId);
            int device = Service<IAppSettingsController>().AppSettings.Device.ID ?? -1;
            Assert.True(device > 0);
            Assert.Equal(device, Run(() => Service<IDeviceController>().GetRegisteredDeviceAsync()).ID);
        });

        [Fact]
        public void StoredUserLogsInOfflineWhenTheServerCannotBeReached() => InApp(() =>
        {
            Assert.True(Login("petr@calrato.example", "Petr-2026").SuccesfullyLoggedIn);
            StopServer();
            Assert.True(Login("petr@calrato.example", "Petr-2026").SuccesfullyLoggedIn);
            Assert.False(Service<IHttpService>().IsOnline);
            Assert.False(Login("nobody@calrato.example", "x").SuccesfullyLoggedIn);
        });

        [Fact]
        public void RememberedUserWithAnExpiredTokenGetsNewTokens() => InApp(() =>
        {
            Assert.True(Login("anna@calrato.example", "Anna-2026").SuccesfullyLoggedIn);
            var user = Service<IUserManager>().ActiveUser;
            string oldToken = user.AccessToken;
            user.Expired = DateTime.UtcNow.AddMinutes(-1);
            Run(() => Service<CalraToDbContext>().UpdateUserAsync(user));

            Stop();
            Start();
            int keptId = Service<IAppSettingsController>().AppSettings.KeepUserID;
            Assert.Equal(user.LoginData.ID, keptId);
            Assert.True(Run(() => Service<IUserManager>().TryLoginUserByIdAsync(keptId)).SuccesfullyLoggedIn);
            var again = Service<IUserManager>().ActiveUser;
            Assert.NotEqual(oldToken, again.AccessToken);
            Assert.True(again.IsAuthorized);
        });

        [Fact]
        public void LogoutForgetsTheUser() => InApp(() =>
        {
            Assert.True(Login("anna@calrato.example", "Anna-2026").SuccesfullyLoggedIn);
            CalraToUserModel loggedOut = null;
            Service<IUserManager>().OnUserLoggedOut += (s, u) => loggedOut = u;
            Service<IUserManager>().LogoutActiveUser(true);
            Assert.True(UnityPlayerLoop.RunUntil(() => loggedOut != null, 10f));
            Assert.Null(Service<IUserManager>().ActiveUser);
            Assert.False(Run(() => Service<CalraToDbContext>().GetUserByUsernameAsync("anna@calrato.example")).LoginData.KeepMe);
        });

        [Fact]
        public void ChangePasswordChecksAndStoresTheNewPassword() => InApp(() =>
        {
            Assert.True(Login("sarah@calrato.example", "Sarah-2026").SuccesfullyLoggedIn);
            var box = UnityPlayerLoop.Find("ChangePasswordView/m_MessageBox");
            string Change(string old, string password)
            {
                box.SetActive(false);
                UnityPlayerLoop.TypeText("ChangePasswordView/m_InputOldPassword", old);
                UnityPlayerLoop.TypeText("ChangePasswordView/m_InputNewPassword", password);
                UnityPlayerLoop.TypeText("ChangePasswordView/m_InputConfirmPassword", password);
                UnityPlayerLoop.Click("ChangePasswordView/m_SaveNewPassword");
                Assert.True(UnityPlayerLoop.RunUntil(() => box.activeSelf, 20f));
                return UnityPlayerLoop.Find("ChangePasswordView/m_MessageBox/m_TxtMessage").GetComponent<UnityEngine.UI.Text>().text;
            }
            var texts = Service<ILocalizationController>();
            Assert.Equal(texts.GetLocalizationText("message_worng_new_password"), Change("Sarah-2026", "abc"));
            Assert.Equal(texts.GetLocalizationText("message_old_password_wrong"), Change("nope", "Sarah-2027"));
            Assert.Equal(texts.GetLocalizationText("message_new_pwd_changed"), Change("Sarah-2026", "Sarah-2027"));
            Assert.Equal("Sarah-2027", Run(() => Service<CalraToDbContext>().GetUserByUsernameAsync("sarah@calrato.example")).LoginData.Password);
            Assert.False(Login("sarah@calrato.example", "Sarah-2026").SuccesfullyLoggedIn);
            Assert.True(Login("sarah@calrato.example", "Sarah-2027").SuccesfullyLoggedIn);
        }, "ChangePasswordView");

        [Fact]
        public void ForgotPasswordAndSignUpPagesOpenInTheBrowser() => InApp(() =>
        {
            string opened = Path.Combine(Application.persistentDataPath, "opened.txt");
            Environment.SetEnvironmentVariable("CALRATO_OPENED", opened);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Application.dataPath, "..", "..", "..", "stubs", "OsOpen") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            string forgot = ApiManager.ServerUrl("https://portal.example/user/forgot-password"), register = ApiManager.ServerUrl("https://portal.example/user/register");
            Service<IWebViewController>().LoadPage(forgot);
            Service<IWebViewController>().LoadPage(register);
            Assert.True(UnityPlayerLoop.RunUntil(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2, 10f));
            Assert.Contains(forgot, File.ReadAllLines(opened));
            Assert.Contains(register, File.ReadAllLines(opened));
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal(HttpStatusCode.OK, http.GetAsync(forgot).Result.StatusCode);
        });

        [Fact]
        public void PingFollowsTheServer() => InApp(() =>
        {
            var ping = Service<IPingToServerController>();
            Run(() => ping.PingToServerManually());
            Assert.True(Service<IHttpService>().IsOnline);
            StopServer();
            Run(() => ping.PingToServerManually());
            Assert.False(Service<IHttpService>().IsOnline);
            StartServer();
            Run(() => ping.PingToServerManually());
            Assert.True(Service<IHttpService>().IsOnline);
        });

        [Fact]
        public void ConnectionTestBeforeLogin() => InApp(() =>
        {
            var test = Service<IConnectionTestingController>();
            Assert.True(Run(() => test.CheckConnectionsAsync(CancellationToken.None)));
            StopServer();
            Assert.False(Run(() => test.CheckConnectionsAsync(CancellationToken.None)));
            Assert.False(Service<IHttpService>().IsOnline);
        });

        // The desktop path: the sign-in window (stubs/ExternalProviderLogin) signs in on the server's CRM page.
        [Fact]
        public void SignInThroughPipedriveNeedsTheCrmAccount() => InApp(() =>
        {
            LoginResponseArgs ExternalLogin(string email, string password)
            {
                Environment.SetEnvironmentVariable("CALRATO_CRM_EMAIL", email);
                Environment.SetEnvironmentVariable("CALRATO_CRM_PASSWORD", password);
                LoginResponseArgs response = null;
                Service<IUserManager>().OnExternalLoginCompleted += (s, e) => response = e;
                Service<IUserManager>().ExternalLogin(CalraTo.UserManagement.Enums.ProviderTypes.PIPEDRIVE);
                Assert.True(UnityPlayerLoop.RunUntil(() => response != null, 20f));
                return response;
            }
            try
            {
                var refused = ExternalLogin("anna@calrato.example", "Anna-2026");
                Assert.False(refused.SuccesfullyLoggedIn);
                Assert.Equal(Service<ILocalizationController>().GetLocalizationText("txt_external_login_failed"), refused.ErrorMessage);
                Assert.True(ExternalLogin("petr@calrato.example", "Petr-2026").SuccesfullyLoggedIn);
                Assert.Equal("petr@calrato.example", Service<IUserManager>().ActiveUser.LoginData.UserName);
            }
            finally { Environment.SetEnvironmentVariable("CALRATO_CRM_EMAIL", null); }
        });
    }
}
