/*
 * Drives the app through its login, home, settings, reset and quit flows as a player would. It
 * clicks and types into views by their hierarchy paths, then asserts on shown texts, settings, the
 * local database and files. Each test begins with Start or OpenSettings. Tests that restart call
 * Stop before the next Start, so state carried across starts can be read back: the kept user, the
 * kiosk PIN or the chosen language. The class is in the PlayerLoop collection, so xUnit never runs
 * it in parallel with other classes in that collection.
 */
using System;
using System.IO;
using System.Linq;
using CalraTo.App;
using CalraTo.Behaviours;
using CalraTo.Data;
using CalraTo.FileManagement;
using CalraTo.LocalizationManagement;
using CalraTo.SettingsManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // The app as the player starts it: CalraToApp (Startup) with the login scene, against the server stand-in.
    [Collection("PlayerLoop")]
    public class AppStartTests : LocalDataServices
    {
        public AppStartTests() : base(true) { }

        /// <summary>
        /// True when Find locates the view. Tests use it to assert that a screen has closed or
        /// never opened.
        /// </summary>
        static bool At(string view) => Find(view) != null;

        [Fact]
        public void LoginThroughTheLoginViewOpensTheHomeScreen()
        {
            // A wrong password comes first. The message text is awaited until it is non-empty, and
            // only then compared with the localized login-error string, so the comparison never
            // sees the box before its text is set.
            Start("LoginView");
            SignIn(password: "wrong");
            Assert.True(Until(() => Text("LoginView/m_MessageBox/m_TxtMessage") != "", 10f));
            Assert.Equal(Local("message_login_error_text"), Text("LoginView/m_MessageBox/m_TxtMessage"));

            // The second sign-in uses the default credentials and succeeds.
            SignIn();
            Opened("UserMenuView");
            // The home screen shows the user's display name, and the user is now stored in the
            // local database.
            Assert.Equal("Anna Nováková", Text("UserMenuView/m_UsernameText"));
            Assert.NotNull(Wait(Get<CalraToDbContext>().GetUserByUsernameAsync("anna@calrato.example")));
            // A device ID above zero has been assigned, and KeepUserID stays -1 because keepMe was
            // not passed.
            Assert.True(CalraToApp.AppSettings.Device.ID > 0);
            Assert.Equal(-1, CalraToApp.AppSettings.KeepUserID);
        }

        [Fact]
        public void RememberedUserIsLoggedInOnTheNextStartUntilLoggedOut()
        {
            Start("LoginView");
            // Signing in with keepMe and stopping the player keeps the user, so the second start
            // reaches UserMenuView with no SignIn call.
            SignIn(keepMe: true);
            Opened("UserMenuView");
            Stop();

            Start("LoginView");
            Opened("UserMenuView");
            // Logging out through the user menu returns to LoginView and resets KeepUserID to -1.
            UnityPlayerLoop.Click("UserMenuView/m_BtnUser");
            UnityPlayerLoop.Click("UserMenuView/m_BtnLogout");
            Opened("LoginView");
            Assert.Equal(-1, CalraToApp.AppSettings.KeepUserID);
            Stop();

            Start("LoginView");
            // After logout, 60 frames give any automatic login time to happen, and At confirms
            // that UserMenuView never appeared.
            UnityPlayerLoop.RunFrames(60);
            Assert.False(At("UserMenuView"));
        }

        [Fact]
        public void SettingsScreenKeepsChangesAndSwitchesTheLanguage()
        {
            // keepMe is true so that after Stop the next start signs in by itself, and the saved
            // settings can be read back in the signed-in app.
            OpenSettings(true);
            var meetings = Find("GeneralSettingsView/m_DropCloseMeetings").GetComponent<Dropdown>();
            // In English, the close-meetings dropdown starts on its one-hour option.
            Assert.Equal("After 1 hour", meetings.options[meetings.value].text);
            UnityPlayerLoop.TypeText("GeneralSettingsView/m_InputKioskModePin", "2468");
            // TypeText on the language dropdown selects Czech by its option text. The meetings
            // option is then awaited in its Czech form, so the open screen relabels without a
            // restart.
            UnityPlayerLoop.TypeText("GeneralSettingsView/m_DropLanguage", "Czech");
            Assert.True(Until(() => meetings.options[meetings.value].text == "Po 1 hodině", 10f));
            Stop();

            Start("LoginView");
            Opened("UserMenuView");
            // After the restart, the PIN is stored under kiosk-pin and the localized string is
            // still Czech, so both choices outlived the start.
            Assert.Equal("2468", Get<ISettingsController>().GetSetting("kiosk-pin").GetString());
            Assert.Equal("Po 1 hodině", Local("txt_auto_close_meetings_1hour"));
        }

        /// <summary>
        /// Starts the app, signs in and opens the settings view from the user menu. keepMe is
        /// passed through so that callers which restart land signed in again.
        /// </summary>
        static void OpenSettings(bool keepMe = false)
        {
            Start("LoginView");
            SignIn(keepMe: keepMe);
            Opened("UserMenuView");
            UnityPlayerLoop.Click("UserMenuView/m_BtnSettings");
            Opened("SettingsView");
        }

        [Fact]
        public void SettingsSectionsShowOneAtATimeAndBackReturnsToTheScreenBefore()
        {
            OpenSettings();
            // The two arrays are parallel: buttons[i] opens sections[i].
            string[] buttons = { "m_BtnGeneral", "m_BtnTerms", "m_BtnPrivacyPolicy" }, sections = { "m_GeneralObject", "m_TermsObject", "m_PrivacyPolicyObject" };
            // The order 1, 2, 0 starts away from the general section, so every click has to switch
            // off the section shown before it.
            foreach (int i in new[] { 1, 2, 0 })
            {
                UnityPlayerLoop.Click("SettingsView/" + buttons[i]);
                // Exactly one section is active, the clicked one. A button counts as highlighted
                // when its Image alpha is above zero, and only the clicked one is.
                Assert.Equal(new[] { sections[i] }, sections.Where(x => Find("SettingsView/" + x).activeSelf));
                Assert.Equal(new[] { buttons[i] }, buttons.Where(x => Find("SettingsView/" + x).GetComponent<Image>().color.a > 0f));
            }
            // Back closes the settings view and returns to the user menu it was opened from.
            UnityPlayerLoop.Click("SettingsView/m_BtnBack");
            Opened("UserMenuView");
            Assert.False(At("SettingsView"));
        }

        [Fact]
        public void ClearCacheEmptiesTheCacheOnceConfirmed()
        {
            OpenSettings();
            // A file is planted under Unity's default cache path so that there is something to
            // clear.
            string cached = Path.Combine(Caching.defaultCache.path, "engine", "__data");
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            File.WriteAllText(cached, "bundle");
            // The first click only asks. Closing the message box leaves the file in place.
            UnityPlayerLoop.Click("SettingsView/m_BtnClearCache");
            Assert.Equal(Local("title_clear_cache"), Text("SettingsView/m_MessageBox/m_TxtTitle"));
            UnityPlayerLoop.Click("SettingsView/m_MessageBox/m_BtnClose");
            Assert.True(File.Exists(cached));
            // The second time, OK empties the whole cache folder.
            UnityPlayerLoop.Click("SettingsView/m_BtnClearCache");
            UnityPlayerLoop.Click("SettingsView/m_MessageBox/m_BtnOk");
            Assert.Empty(Directory.GetFileSystemEntries(Caching.defaultCache.path));
        }

        [Fact]
        public void ResetDeletesTheAppDataAndStartsOverAtTheLoginScreen()
        {
            OpenSettings(true);
            // keepMe and a kiosk PIN give the reset something to undo. The user's offline folder,
            // named 1, is awaited until it holds Avatar.png.
            UnityPlayerLoop.TypeText("GeneralSettingsView/m_InputKioskModePin", "2468");
            string user = Path.Combine(PathManager.GetOfflineFolderPath(), "1");
            Assert.True(Until(() => File.Exists(Path.Combine(user, "Avatar.png")), 10f));
            // The reset dialog is opened and dismissed twice, once with Cancel and once with
            // Close. One frame runs before each dismissal so the dialog exists to receive the
            // click.
            foreach (var button in new[] { "m_BtnCancel", "m_BtnClose" })
            {
                UnityPlayerLoop.Click("SettingsView/m_BtnResetApp");
                UnityPlayerLoop.RunFrames(1);
                UnityPlayerLoop.Click("SettingsView/m_ResetAppDialog/" + button);
            }
            // Ten more frames later, the settings view is still shown and the user folder still
            // exists.
            UnityPlayerLoop.RunFrames(10);
            Assert.True(At("SettingsView") && Directory.Exists(user));

            // OK performs the reset and the app returns to LoginView.
            UnityPlayerLoop.Click("SettingsView/m_BtnResetApp");
            UnityPlayerLoop.RunFrames(1);
            UnityPlayerLoop.Click("SettingsView/m_ResetAppDialog/m_BtnOk");
            Opened("LoginView");
            // Get may yield null while the app restarts, so the null-conditional result is
            // compared with true.
            Assert.True(Until(() => Get<ILocalizationController>()?.IsInitialized() == true, 10f));
            // The user folder, the stored user, the kept user and the kiosk PIN are all gone, and
            // a fresh sign-in still works.
            Assert.False(Directory.Exists(user));
            Assert.Null(Wait(Get<CalraToDbContext>().GetUserByUsernameAsync("anna@calrato.example")));
            Assert.Equal(-1, CalraToApp.AppSettings.KeepUserID);
            Assert.Equal("", Get<ISettingsController>().GetSetting("kiosk-pin").GetString());
            SignIn();
            Opened("UserMenuView");
        }

        [Fact]
        public void QuitFromTheLoginScreenTheUserMenuOrAQuitButtonEndsThePlayer()
        {
            // Three ways to quit are tried, each after its own Start: the login screen's quit
            // button, ExitApplication on a newly added component, and the user menu's exit button.
            Start("LoginView");
            Quits(() => UnityPlayerLoop.Click("LoginView/m_BtnApplicationQuit"));
            Start("LoginView");
            Quits(() => new GameObject("Quit").AddComponent<ExitApplicationBehaviour>().ExitApplication());
            Start("LoginView");
            SignIn();
            Opened("UserMenuView");
            Quits(() => UnityPlayerLoop.Click("UserMenuView/m_BtnExitApplication"));
        }

        [Fact]
        public void ScreenshotIsSavedAsAPngOfTheScreensSize()
        {
            // Boot is given only the CaptureScreenshot object.
            Boot("CaptureScreenshot");
            var capture = Find("CaptureScreenshot").GetComponent<CaptureScreenshot>();
            capture.TakeScreenshot();
            // The saved file must decode as an image the size of the screen. LoadImage resizes the
            // 1×1 texture to the decoded size.
            var file = new FileInfo(Path.Combine(Application.persistentDataPath, "screen.png"));
            Assert.True(capture.Save(file));
            var png = new Texture2D(1, 1);
            Assert.True(png.LoadImage(File.ReadAllBytes(file.FullName)));
            Assert.Equal((Screen.width, Screen.height), (png.width, png.height));
        }
    }
}
