using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using CalraTo.App;
using CalraTo.Behaviours;
using CalraTo.Data;
using CalraTo.FileManagement;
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
            new KeyValuePair<string, string[]>("LoginScreen", new[] { "CalraToApp", "LoginView" }),
            new KeyValuePair<string, string[]>("HomeScreen", new[] { "UserMenuView" }),
            new KeyValuePair<string, string[]>("SettingsScreen", new[] { "GeneralSettingsView", "SettingsView" }),
        };
        static readonly Dictionary<string, string[]> s_With = new Dictionary<string, string[]>
        {
            ["SettingsView/m_ResetAppDialog"] = new[] { "ResetAppView" },
            ["SettingsView/m_BtnGeneral"] = new[] { "Image" }, ["SettingsView/m_BtnTerms"] = new[] { "Image" }, ["SettingsView/m_BtnPrivacyPolicy"] = new[] { "Image" },
            ["SettingsView/m_BugReportDialog"] = new[] { "BugReportView" },
        };
        static readonly string[] s_Set =
        {
            "SettingsView/m_TermsObject.m_IsActive=0", "SettingsView/m_PrivacyPolicyObject.m_IsActive=0",
            "SettingsView/m_MessageBox.m_IsActive=0", "SettingsView/m_ResetAppDialog.m_IsActive=0",
            "SettingsView/m_BugReportDialog.m_MessageBox=SettingsView/m_MessageBox", "SettingsView/m_BugReportDialog.m_IsActive=0",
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
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp", "LoginView" }, s_Scenes, s_With, s_Set);
            Assert.True(UnityPlayerLoop.RunUntil(() => Service<ILocalizationController>().IsInitialized(), 10f));
        }

        static void Quit() => LocalDataServices.Stop();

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

        static void OpenSettings(bool keepMe = false)
        {
            Start();
            Login("Anna-2026", keepMe);
            Opened("UserMenuView");
            UnityPlayerLoop.Click("UserMenuView/m_BtnSettings");
            Opened("SettingsView");
        }

        [Fact]
        public void SettingsSectionsShowOneAtATimeAndBackReturnsToTheScreenBefore()
        {
            OpenSettings();
            string[] buttons = { "m_BtnGeneral", "m_BtnTerms", "m_BtnPrivacyPolicy" }, sections = { "m_GeneralObject", "m_TermsObject", "m_PrivacyPolicyObject" };
            foreach (int i in new[] { 1, 2, 0 })
            {
                UnityPlayerLoop.Click("SettingsView/" + buttons[i]);
                Assert.Equal(new[] { sections[i] }, sections.Where(x => UnityPlayerLoop.Find("SettingsView/" + x).activeSelf));
                Assert.Equal(new[] { buttons[i] }, buttons.Where(x => UnityPlayerLoop.Find("SettingsView/" + x).GetComponent<Image>().color.a > 0f));
            }
            UnityPlayerLoop.Click("SettingsView/m_BtnBack");
            Opened("UserMenuView");
            Assert.False(At("SettingsView"));
        }

        [Fact]
        public void ClearCacheEmptiesTheCacheOnceConfirmed()
        {
            OpenSettings();
            string cached = Path.Combine(Caching.defaultCache.path, "engine", "__data");
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            File.WriteAllText(cached, "bundle");
            UnityPlayerLoop.Click("SettingsView/m_BtnClearCache");
            Assert.Equal(Service<ILocalizationController>().GetLocalizationText("title_clear_cache"), Text("SettingsView/m_MessageBox/m_TxtTitle"));
            UnityPlayerLoop.Click("SettingsView/m_MessageBox/m_BtnClose");
            Assert.True(File.Exists(cached));
            UnityPlayerLoop.Click("SettingsView/m_BtnClearCache");
            UnityPlayerLoop.Click("SettingsView/m_MessageBox/m_BtnOk");
            Assert.Empty(Directory.GetFileSystemEntries(Caching.defaultCache.path));
        }

        [Fact]
        public void ResetDeletesTheAppDataAndStartsOverAtTheLoginScreen()
        {
            OpenSettings(true);
            UnityPlayerLoop.TypeText("GeneralSettingsView/m_InputKioskModePin", "2468");
            string user = Path.Combine(PathManager.GetOfflineFolderPath(), "1");
            Assert.True(UnityPlayerLoop.RunUntil(() => File.Exists(Path.Combine(user, "Avatar.png")), 10f));
            foreach (var button in new[] { "m_BtnCancel", "m_BtnClose" })
            {
                UnityPlayerLoop.Click("SettingsView/m_BtnResetApp");
                UnityPlayerLoop.RunFrames(1);
                UnityPlayerLoop.Click("SettingsView/m_ResetAppDialog/" + button);
            }
            UnityPlayerLoop.RunFrames(10);
            Assert.True(At("SettingsView") && Directory.Exists(user));

            UnityPlayerLoop.Click("SettingsView/m_BtnResetApp");
            UnityPlayerLoop.RunFrames(1);
            UnityPlayerLoop.Click("SettingsView/m_ResetAppDialog/m_BtnOk");
            Opened("LoginView");
            Assert.True(UnityPlayerLoop.RunUntil(() => Service<ILocalizationController>()?.IsInitialized() == true, 10f));
            Assert.False(Directory.Exists(user));
            Assert.Null(Task.Run(() => Service<CalraToDbContext>().GetUserByUsernameAsync("anna@calrato.example")).Result);
            Assert.Equal(-1, CalraToApp.AppSettings.KeepUserID);
            Assert.Equal("", Service<ISettingsController>().GetSetting("kiosk-pin").GetString());
            Login("Anna-2026", false);
            Opened("UserMenuView");
        }

        // The player ends: CalraToApp has quit and finished its OnDestroy (its start-up done first: the next start reads the texts it saved).
        void Quits(Action quit)
        {
            LocalDataServices.WaitForTheServersTexts(m_Server);
            bool done = false;
            CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            quit();
            Assert.True(UnityPlayerLoop.RunUntil(() => done, 10f));
            Assert.True(UnityPlayerLoop.QuitRequested);
        }

        [Fact]
        public void QuitFromTheLoginScreenTheUserMenuOrAQuitButtonEndsThePlayer()
        {
            Start();
            Quits(() => UnityPlayerLoop.Click("LoginView/m_BtnApplicationQuit"));
            Start();
            Quits(() => new GameObject("Quit").AddComponent<ExitApplicationBehaviour>().ExitApplication());
            Start();
            Login("Anna-2026", false);
            Opened("UserMenuView");
            Quits(() => UnityPlayerLoop.Click("UserMenuView/m_BtnExitApplication"));
        }

        [Fact]
        public void ScreenshotIsSavedAsAPngOfTheScreensSize()
        {
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CaptureScreenshot" });
            try
            {
                var capture = UnityPlayerLoop.Find("CaptureScreenshot").GetComponent<CaptureScreenshot>();
                capture.TakeScreenshot();
                var file = new FileInfo(Path.Combine(Application.persistentDataPath, "screen.png"));
                Assert.True(capture.Save(file));
                var png = new Texture2D(1, 1);
                Assert.True(png.LoadImage(File.ReadAllBytes(file.FullName)));
                Assert.Equal((Screen.width, Screen.height), (png.width, png.height));
            }
            finally { UnityPlayerLoop.Shutdown(); }
        }
    }
}
