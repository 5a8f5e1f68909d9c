using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.App.Controllers;
using CalraTo.Data;
using CalraTo.FileManagement;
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
    public abstract class LocalDataServices : IDisposable
    {
        // The user manager is another job's: here no one is logged in until a test says so.
        protected class NoUserManager : BaseInjectableObject, IUserManager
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

        protected LocalDataServices()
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

        protected static T Get<T>() => DependencyInjectionService.GetService<T>();

        // Boots the player on the test's thread, so the services' awaits resume in its frames.
        protected virtual void Start()
        {
            UnityPlayerLoop.Boot(typeof(CalraToDbContext).Assembly, new string[0]);
            DependencyInjectionService.DestroyAllServices();
            DependencyInjectionService.AddSingleton<CalraToDbContext>(new CalraToDbContext());
            DependencyInjectionService.AddService<IAppSettingsController, AppSettingsController>();
            DependencyInjectionService.AddService<IPathManager, PathManager>();
            DependencyInjectionService.AddService<IFileManager, FileManager>();
            DependencyInjectionService.AddService<IUserManager, NoUserManager>();
            DependencyInjectionService.AddService<ILogController, LogController>();
            AddServices();
            Get<CalraToDbContext>().InitializeDatabase();
            DependencyInjectionService.CompleteConfiguration();
        }

        protected virtual void AddServices() { }

        protected static void Stop()
        {
            Get<ILocalizationController>()?.Dispose();
            Get<ISettingsController>()?.Dispose();
            Get<CalraToDbContext>()?.Dispose();
            DependencyInjectionService.DestroyAllServices();
        }

        protected static T Wait<T>(Task<T> task)
        {
            Assert.True(UnityPlayerLoop.RunUntil(() => task.IsCompleted, 10));
            return task.Result;
        }

        protected static void Wait(Task task) => Assert.True(UnityPlayerLoop.RunUntil(() => task.IsCompleted, 10));
    }

    [Collection("PlayerLoop")]
    public class LocalDataTests : LocalDataServices
    {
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
            Wait(Get<CalraToDbContext>().InsertMeetingAsync(new Meeting { IdOwner = 3 }));
            Wait(Get<CalraToDbContext>().DestroyDatabaseAsync());
            Assert.False(File.Exists(Path.Combine(PathManager.GetOfflineFolderPath(), "CalraToDb.db")));
            Stop();

            Start();
            Assert.Empty(Wait(Get<CalraToDbContext>().GetMeetingsAsync(3, 10, 0)));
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
