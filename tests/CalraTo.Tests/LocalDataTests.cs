using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.App;
using CalraTo.Data;
using CalraTo.FileManagement;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.LogManagement;
using CalraTo.LogManagement.Models;
using CalraTo.MeetingsManagement.Models;
using CalraTo.SettingsManagement;
using CalraTo.UserManagement;
using DependencyInjectionFramework;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // The app as the player starts it (CalraToApp runs Startup), on a fresh persistent data folder per test.
    public abstract class LocalDataServices : IDisposable
    {
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-data-" + Guid.NewGuid().ToString("N"));

        protected LocalDataServices() => Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);

        public virtual void Dispose()
        {
            Stop();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        protected static T Get<T>() => DependencyInjectionService.GetService<T>();

        // Boots the player on the test's thread, so the services' awaits resume in its frames: CalraToApp and the given roots.
        protected static void Start(params string[] roots) => Start(null, null, roots);

        protected static void Start(IList<KeyValuePair<string, string[]>> scenes, IDictionary<string, string[]> with, params string[] roots)
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp" }.Concat(roots).ToArray(), scenes, with);
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<ILocalizationController>()?.IsInitialized() == true && CalraToApp.AppSettings != null, 10));
        }

        // The app's start-up is over once it has taken the server's newer texts (its last request at start, made when online).
        internal static void WaitForTheServersTexts(CalraToServer.ServerHost server)
        {
            var version = server.State.Localizations.First(x => (string)x["RowKey"] == "languageVersion")["English"].ToString();
            Assert.True(UnityPlayerLoop.RunUntil(() => !Get<IHttpService>().IsOnline || Get<ILocalizationController>().GetLocalizationText("languageVersion") == version, 10));
        }

        // Quits as the app does once a store sync under way is over (its work would go on in the next test's frames): downloads
        // and sync timer stopped (a finished download moved in place), then CalraToApp's OnDestroy (settings saved, services disposed).
        internal static void Stop()
        {
            if (!CalraToApp.Instance) { UnityPlayerLoop.Shutdown(); return; }
            UnityPlayerLoop.RunUntil(() => Get<IUserManager>()?.ActiveUser == null || Get<ICalraToFileManager>()?.IsSyncing() != true, 10);
            var stopped = CalraToApp.Instance.StopAppActivity();
            Assert.True(UnityPlayerLoop.RunUntil(() => stopped.IsCompleted, 10));
            UnityPlayerLoop.RunFrames(20);
            bool done = false;
            CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            UnityPlayerLoop.Shutdown();
            Assert.True(UnityPlayerLoop.RunUntil(() => done, 10));
        }

        protected static T Wait<T>(Task<T> task)
        {
            Assert.True(UnityPlayerLoop.RunUntil(() => task.IsCompleted, 10));
            return task.Result;
        }

        protected static void Wait(Task task) => Assert.True(UnityPlayerLoop.RunUntil(() => task.IsCompleted, 10));

        protected static string DbPath => Path.Combine(PathManager.GetOfflineFolderPath(), "CalraToDb.db");
    }

    [Collection("PlayerLoop")]
    public class LocalDataTests : LocalDataServices
    {
        [Fact]
        public void DatabaseIsCreatedOnFirstStartAndReopenedWithItsData()
        {
            Start();
            Assert.True(File.Exists(DbPath));
            var meeting = new Meeting { IdOwner = 3, Title = "Kick-off", Start = DateTimeOffset.Now, StartLocal = DateTime.Now, EndLocal = DateTime.Now };
            Wait(Get<CalraToDbContext>().InsertMeetingAsync(meeting));
            Stop();

            Start();
            Assert.Equal("Kick-off", Assert.Single(Wait(Get<CalraToDbContext>().GetMeetingsAsync(3, 10, 0))).Title);
        }

        [Fact]
        public void AnOlderTableGainsTheNewColumnsAndKeepsItsRows()
        {
            Directory.CreateDirectory(PathManager.GetOfflineFolderPath());
            using (var old = new SQLite.SQLiteConnection(DbPath))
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
            Assert.False(File.Exists(DbPath));
            Stop();

            Start();
            Assert.Empty(Wait(Get<CalraToDbContext>().GetMeetingsAsync(3, 10, 0)));
        }

        [Fact]
        public void AppSettingsAreSavedAndReadBackAcrossStarts()
        {
            Start();
            Assert.Equal(-1, CalraToApp.AppSettings.KeepUserID);
            CalraToApp.AppSettings.Device.NotificationToken = "token-1";
            Stop();

            Start();
            Assert.Equal("token-1", CalraToApp.AppSettings.Device.NotificationToken);
        }

        [Fact]
        public void TextsLoadInTheChosenLanguageAndSwitchWithTheLanguageSetting()
        {
            Start();
            var texts = Get<ILocalizationController>();
            Assert.Equal("Synchronized", texts.GetLocalizationText("txt_sync_completed"));
            Assert.Equal("", texts.GetLocalizationText("txt_no_such_key"));

            Get<ISettingsController>().UpdateSetting("languageIso", "cs-CZ");
            Assert.True(UnityPlayerLoop.RunUntil(() => texts.GetLocalizationText("txt_sync_completed") == "Synchronizováno", 10));
        }

        [Fact]
        public void AnOlderLocalLanguageFileIsReplacedByTheNewerResource()
        {
            Start();
            Stop();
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
            Assert.Equal("Warning", logs.GetAllLogs().Single(l => l.Message == "disk almost full").LogTypeStr);
        }
    }
}
