using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.App.Controllers;
using CalraTo.Assets.Scripts.Cache;
using CalraTo.Data;
using CalraTo.FileManagement;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.LogManagement;
using CalraTo.LogManagement.Models;
using CalraTo.MeetingsManagement.Models;
using CalraTo.SettingsManagement;
using CalraTo.UserManagement;
using CalraTo.UserManagement.Enums;
using CalraTo.UserManagement.Models;
using DependencyInjectionFramework;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // The local data services joined as Startup joins them, on a fresh persistent data folder per test.
    [Collection("PlayerLoop")]
    public class LocalDataTests : IDisposable
    {
        // The user manager is another job's: here no one is logged in until a test says so.
        private class NoUserManager : BaseInjectableObject, IUserManager
        {
            public CalraToUserModel ActiveUser { get; set; }
            public bool IsAuthorized => false;
            public event EventHandler<CalraToUserModel> OnUserLoggedIn;
            public event EventHandler<LoginResponseArgs> OnExternalLoginCompleted;
            public event EventHandler<CalraToUserModel> OnUserLoggedOut;
            public void LogIn(CalraToUserModel user) { ActiveUser = user; OnUserLoggedIn?.Invoke(this, user); }
            public void ExternalLogin(ProviderTypes providerType) => throw new NotSupportedException();
            public string GetUniqueUserID() => throw new NotSupportedException();
            public Task<LoginResponseArgs> LoginUserAsync(string username, string password, bool keepMe) => throw new NotSupportedException();
            public void LogoutActiveUser(bool throwEvent = true) => throw new NotSupportedException();
            public Task<LoginResponseArgs> TryLoginUserByIdAsync(int userId) => throw new NotSupportedException();
            public Task<ChangePasswordResultModel> TryChangePasswordAsync(string oldPassword, string newPassword) => throw new NotSupportedException();
        }

        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-data-" + Guid.NewGuid().ToString("N"));

        public LocalDataTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
        }

        public void Dispose()
        {
            Stop();
            UnityPlayerLoop.Shutdown();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        private static T Get<T>() => DependencyInjectionService.GetService<T>();

        // Boots the player on the test's thread, so the services' awaits resume in its frames.
        private static void Start()
        {
            UnityPlayerLoop.Boot(typeof(CalraToDbContext).Assembly, new string[0]);
            DependencyInjectionService.DestroyAllServices();
            DependencyInjectionService.AddSingleton<CalraToDbContext>(new CalraToDbContext());
            DependencyInjectionService.AddService<IAppSettingsController, AppSettingsController>();
            DependencyInjectionService.AddService<IHttpService, HttpService>();
            DependencyInjectionService.AddService<IPathManager, PathManager>();
            DependencyInjectionService.AddService<IFileManager, FileManager>();
            DependencyInjectionService.AddService<IUserManager, NoUserManager>();
            DependencyInjectionService.AddService<ILocalizationController, LocalizationController>();
            DependencyInjectionService.AddService<ILogController, LogController>();
            DependencyInjectionService.AddService<ISettingsController, SettingsController>();
            DependencyInjectionService.AddService<ICacheController, CacheController>();
            Get<CalraToDbContext>().InitializeDatabase();
            DependencyInjectionService.CompleteConfiguration();
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<ILocalizationController>().IsInitialized(), 10));
        }

        private static void Stop()
        {
            Get<ILocalizationController>()?.Dispose();
            Get<ISettingsController>()?.Dispose();
            Get<CalraToDbContext>()?.Dispose();
            DependencyInjectionService.DestroyAllServices();
        }

        private static T Wait<T>(Task<T> task)
        {
            Assert.True(UnityPlayerLoop.RunUntil(() => task.IsCompleted, 10));
            return task.Result;
        }

        private static void Wait(Task task) => Assert.True(UnityPlayerLoop.RunUntil(() => task.IsCompleted, 10));

        [Fact]
        public void DatabaseIsCreatedOnFirstStartAndReopenedWithItsData()
        {
            Start();
            Assert.True(File.Exists(Path.Combine(PathManager.GetOfflineFolderPath(), "CalraToDb.db")));
            var meeting = new Meeting { IdOwner = 3, Title = "Kick-off", Start = DateTimeOffset.Now, StartLocal = DateTime.Now, EndLocal = DateTime.Now };
            Wait(Get<CalraToDbContext>().InsertMeetingAsync(meeting));
            Stop();

            Start();
            var meetings = Wait(Get<CalraToDbContext>().GetMeetingsAsync(3, 10, 0));
            Assert.Equal("Kick-off", Assert.Single(meetings).Title);
        }

        [Fact]
        public void AnOlderTableGainsTheNewColumnsAndKeepsItsRows()
        {
            Directory.CreateDirectory(PathManager.GetOfflineFolderPath());
            using (var old = new SQLite.SQLiteConnection(Path.Combine(PathManager.GetOfflineFolderPath(), "CalraToDb.db")))
            {
                old.Execute("create table Settings (LocalDbId integer primary key autoincrement, SettingId varchar)");
                old.Execute("insert into Settings (SettingId) values ('kept-row')");
            }
            Start();
            var db = Get<CalraToDbContext>();
            Assert.Equal(3, db.Connection.GetTableInfo("Settings").Count);
            Assert.Contains(Wait(db.GetSettingsAsync()), s => s.SettingId == "kept-row");
        }

        [Fact]
        public void ADestroyedDatabaseStartsAgainFromTheSeed()
        {
            Start();
            Get<ISettingsController>().UpdateSetting("textures-number", "50");
            UnityPlayerLoop.RunFrames(5);
            Wait(Get<CalraToDbContext>().DestroyDatabaseAsync());
            Assert.False(File.Exists(Path.Combine(PathManager.GetOfflineFolderPath(), "CalraToDb.db")));
            Stop();

            Start();
            Assert.Equal("75", Get<ISettingsController>().GetSetting("textures-number").SettingValue);
        }

        [Fact]
        public void AppSettingsAreSavedAndReadBackAcrossStarts()
        {
            Start();
            var appSettings = Get<IAppSettingsController>();
            Wait(appSettings.LoadAppSettingsAsync());
            Assert.Equal(-1, appSettings.AppSettings.KeepUserID);
            var user = new CalraToUserModel { LoginData = new LoginDataModel("anna", "pw", keepMe: true) { ID = 7 } };
            ((NoUserManager)Get<IUserManager>()).LogIn(user);
            UnityPlayerLoop.RunFrames(5);
            Stop();

            Start();
            appSettings = Get<IAppSettingsController>();
            Wait(appSettings.LoadAppSettingsAsync());
            Assert.Equal(7, appSettings.AppSettings.KeepUserID);
        }

        [Fact]
        public void SettingsStartAtDefaultsKeepAnUpdateAndRaiseTheLanguageChange()
        {
            Start();
            var settings = Get<ISettingsController>();
            Assert.Equal(75, settings.GetSetting("textures-number").GetInt());
            Assert.False(settings.GetSetting("kiosk-use-kiosk").GetBool());
            string changedTo = null;
            settings.LanguageSettingsChanged += (s, iso) => changedTo = iso;
            settings.UpdateSetting("textures-number", "50");
            settings.UpdateSetting("languageIso", "cs-CZ");
            Assert.Equal("cs-CZ", changedTo);
            UnityPlayerLoop.RunFrames(5);
            Stop();

            Start();
            settings = Get<ISettingsController>();
            Assert.Equal(50, settings.GetSetting("textures-number").GetInt());
            Assert.Equal("cs-CZ", settings.GetSetting("languageIso").GetString());
        }

        [Fact]
        public void TextsLoadInTheChosenLanguageAndSwitchWithTheLanguageSetting()
        {
            Start();
            var localization = Get<ILocalizationController>();
            Assert.Equal("Synchronized", localization.GetLocalizationText("txt_sync_completed"));
            Assert.Equal("", localization.GetLocalizationText("txt_no_such_key"));

            Get<ISettingsController>().UpdateSetting("languageIso", "cs-CZ");
            Assert.True(UnityPlayerLoop.RunUntil(() => localization.GetLocalizationText("txt_sync_completed") == "Synchronizováno", 10));
        }

        [Fact]
        public void AnOlderLocalLanguageFileIsReplacedByTheNewerResource()
        {
            Directory.CreateDirectory(PathManager.GetOfflineFolderPath());
            File.WriteAllText(Path.Combine(PathManager.GetOfflineFolderPath(), "localizations.json"),
                "[{\"RowKey\":\"languageVersion\",\"Czech\":\"0\",\"English\":\"0\"},{\"RowKey\":\"txt_sync_completed\",\"Czech\":\"x\",\"English\":\"old\"}]");
            Start();
            Assert.Equal("Synchronized", Get<ILocalizationController>().GetLocalizationText("txt_sync_completed"));
        }

        [Fact]
        public void LogLinesAreKeptInTheDatabaseAndOldOnesDeleted()
        {
            Start();
            var logs = Get<ILogController>();
            string added = null;
            logs.OnLogAdded += (s, e) => added = e.Log.Message;
            Debug.LogWarning("disk almost full");
            Assert.True(UnityPlayerLoop.RunUntil(() => added == "disk almost full", 10));
            var old = new LogModel { EventDate = DateTime.UtcNow.AddDays(-30), LogTypeStr = "Log", Message = "last month" };
            Wait(Get<CalraToDbContext>().InserLogEntryAsync(old));
            Assert.Contains(logs.GetAllLogs(), l => l.Message == "last month");

            logs.DeleteOldLogsFromDB();
            Assert.True(UnityPlayerLoop.RunUntil(() => logs.GetAllLogs().All(l => l.Message != "last month"), 10));
            var kept = logs.GetAllLogs().Single(l => l.Message == "disk almost full");
            Assert.Equal("Warning", kept.LogTypeStr);
        }
    }
}
