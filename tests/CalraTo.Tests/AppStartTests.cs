using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CalraTo.App;
using CalraTo.Data;
using CalraTo.LocalizationManagement;
using CalraTo.SettingsManagement;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // The app as the player starts it: CalraToApp (Startup) with the login scene, against the server stand-in.
    [Collection("PlayerLoop")]
    public class AppStartTests : IDisposable
    {
        static readonly KeyValuePair<string, string[]>[] s_Scenes =
        {
            new KeyValuePair<string, string[]>("LoginScreen", new[] { "LoginView" }),
            new KeyValuePair<string, string[]>("HomeScreen", new[] { "UserMenuView" }),
            new KeyValuePair<string, string[]>("SettingsScreen", new[] { "GeneralSettingsView" }),
        };
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-start-" + Guid.NewGuid().ToString("N"));
        readonly ServerHost m_Server;

        public AppStartTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
            m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;
        }

        public void Dispose()
        {
            if (CalraToApp.Instance) Quit();
            Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        static T Service<T>() => DependencyInjectionService.GetService<T>();

        static string Text(string path) => UnityPlayerLoop.Find(path).GetComponent<Text>().text;

        static void Start()
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp", "LoginView" }, s_Scenes);
            Assert.True(UnityPlayerLoop.RunUntil(() => Service<ILocalizationController>().IsInitialized(), 10f));
        }

        // Quits once the app's downloads are stopped (a finished one is moved in place) and lets CalraToApp finish its OnDestroy (settings saved, services disposed).
        static void Quit()
        {
            var stopped = CalraToApp.Instance.StopAppActivity();
            Assert.True(UnityPlayerLoop.RunUntil(() => stopped.IsCompleted, 10f));
            UnityPlayerLoop.RunFrames(20);
            bool done = false;
            CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            UnityPlayerLoop.Shutdown();
            Assert.True(UnityPlayerLoop.RunUntil(() => done, 10f));
        }

        static void Login(string password, bool keepMe)
        {
            UnityPlayerLoop.TypeText("LoginView/m_UsernameInput", "anna@calrato.example");
            UnityPlayerLoop.TypeText("LoginView/m_PasswordInput", password);
            if (keepMe) UnityPlayerLoop.Click("LoginView/m_KeepMe");
            UnityPlayerLoop.Click("LoginView/m_LoginButton");
        }

        static bool At(string view) => UnityPlayerLoop.Find(view) != null;

        // The scene is loaded and its views have started.
        static void Opened(string view)
        {
            Assert.True(UnityPlayerLoop.RunUntil(() => At(view), 10f));
            UnityPlayerLoop.RunFrames(2);
        }

        [Fact]
        public void LoginThroughTheLoginViewOpensTheHomeScreen()
        {
            Start();
            Login("wrong", false);
            Assert.True(UnityPlayerLoop.RunUntil(() => Text("LoginView/m_MessageBox/m_TxtMessage") != "", 10f));
            Assert.Equal(Service<ILocalizationController>().GetLocalizationText("message_login_error_text"), Text("LoginView/m_MessageBox/m_TxtMessage"));

            Login("Anna-2026", false);
            Opened("UserMenuView");
            Assert.Equal("Anna Nováková", Text("UserMenuView/m_UsernameText"));
            Assert.NotNull(Task.Run(() => Service<CalraToDbContext>().GetUserByUsernameAsync("anna@calrato.example")).Result);
            Assert.True(CalraToApp.AppSettings.Device.ID > 0);
            Assert.Equal(-1, CalraToApp.AppSettings.KeepUserID);
        }

        [Fact]
        public void RememberedUserIsLoggedInOnTheNextStartUntilLoggedOut()
        {
            Start();
            Login("Anna-2026", true);
            Opened("UserMenuView");
            Quit();

            Start();
            Opened("UserMenuView");
            UnityPlayerLoop.Click("UserMenuView/m_BtnUser");
            UnityPlayerLoop.Click("UserMenuView/m_BtnLogout");
            Opened("LoginView");
            Assert.Equal(-1, CalraToApp.AppSettings.KeepUserID);
            Quit();

            Start();
            UnityPlayerLoop.RunFrames(60);
            Assert.False(At("UserMenuView"));
        }

        [Fact]
        public void SettingsScreenKeepsChangesAndSwitchesTheLanguage()
        {
            Start();
            Login("Anna-2026", true);
            Opened("UserMenuView");
            UnityPlayerLoop.Click("UserMenuView/m_BtnSettings");
            Opened("GeneralSettingsView");
            var meetings = UnityPlayerLoop.Find("GeneralSettingsView/m_DropCloseMeetings").GetComponent<Dropdown>();
            Assert.Equal("After 1 hour", meetings.options[meetings.value].text);
            UnityPlayerLoop.TypeText("GeneralSettingsView/m_InputKioskModePin", "2468");
            UnityPlayerLoop.TypeText("GeneralSettingsView/m_DropLanguage", "Czech");
            Assert.True(UnityPlayerLoop.RunUntil(() => meetings.options[meetings.value].text == "Po 1 hodině", 10f));
            Quit();

            Start();
            Opened("UserMenuView");
            Assert.Equal("2468", Service<ISettingsController>().GetSetting("kiosk-pin").GetString());
            Assert.Equal("Po 1 hodině", Service<ILocalizationController>().GetLocalizationText("txt_auto_close_meetings_1hour"));
        }
    }
}
