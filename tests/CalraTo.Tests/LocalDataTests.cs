/*
 * Tests the local SQLite database, app settings, localized texts and log storage. Each test starts
 * the app with Start, works through services from Get, and often calls Stop and then Start again.
 * A second start has to read back what the first run left in the test's own fresh data folder. The
 * database file sits in the offline folder that PathManager gives. Waits go through Wait and Until
 * because the services' awaits resume in the player loop's frames.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CalraTo.App;
using CalraTo.Data;
using CalraTo.FileManagement;
using CalraTo.LogManagement;
using CalraTo.LogManagement.Models;
using CalraTo.MeetingsManagement.Models;
using CalraTo.SettingsManagement;
using CalraTo.UserManagement.Models;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // The local data services as Startup joins them, on the app as the player starts it.
    [Collection("PlayerLoop")]
    public class LocalDataTests : LocalDataServices
    {
        /// <summary>
        /// This is a property so the path is read each time: the offline folder depends on the
        /// persistent data path, which is set for each test.
        /// </summary>
        static string DbPath => Path.Combine(PathManager.GetOfflineFolderPath(), "CalraToDb.db");

        [Fact]
        public void DatabaseIsCreatedOnFirstStartAndReopenedWithItsData()
        {
            // The first start creates the file. Stop runs the app's OnDestroy, so the second Start
            // opens the same file from disk, and the meeting can only come from what was written
            // there.
            Start();
            Assert.True(File.Exists(DbPath));
            var meeting = new Meeting { IdOwner = 3, Title = "Kick-off", Start = DateTimeOffset.Now, StartLocal = DateTime.Now, EndLocal = DateTime.Now };
            Wait(Get<CalraToDbContext>().InsertMeetingAsync(meeting));
            Stop();

            Start();
            // The arguments are the owner id the row was stored with (3), then a page of up to 10
            // rows from offset 0.
            Assert.Equal("Kick-off", Assert.Single(Wait(Get<CalraToDbContext>().GetMeetingsAsync(3, 10, 0))).Title);
        }

        [Fact]
        public void AnOlderTableGainsTheNewColumnsAndKeepsItsRows()
        {
            // The folder is created by hand because this database is written before any start of
            // the app has made it.
            Directory.CreateDirectory(PathManager.GetOfflineFolderPath());
            using (var old = new SQLite.SQLiteConnection(DbPath))
            {
                // The old table has only two columns.
                old.Execute("create table Settings (LocalDbId integer primary key autoincrement, SettingId varchar)");
                old.Execute("insert into Settings (SettingId) values ('kept-row')");
            }
            Start();
            var db = Get<CalraToDbContext>();
            // Three columns after the start mean the app added the missing column to the existing
            // table instead of recreating it. The row found next shows the old data survived.
            Assert.Equal(3, db.Connection.GetTableInfo("Settings").Count);
            Assert.Contains(Wait(db.GetSettingsAsync()), s => s.SettingId == "kept-row");
        }

        [Fact]
        public void ADestroyedDatabaseStartsAgainFromTheSeed()
        {
            Start();
            Wait(Get<CalraToDbContext>().InsertMeetingAsync(new Meeting { IdOwner = 3 }));
            // DestroyDatabaseAsync deletes the file itself. The next Start must build a new empty
            // database, so no meeting of owner 3 is left.
            Wait(Get<CalraToDbContext>().DestroyDatabaseAsync());
            Assert.False(File.Exists(DbPath));
            Stop();

            Start();
            Assert.Empty(Wait(Get<CalraToDbContext>().GetMeetingsAsync(3, 10, 0)));
        }

        // A row stored twice (two sign-ins of a new user at once) is refused and undone: the database takes the next rows and keeps them.
        [Fact]
        public void AnInsertTheDatabaseRefusesLeavesItWorking()
        {
            Start();
            var db = Get<CalraToDbContext>();
            var user = new CalraToUserModel { LoginData = new LoginDataModel("anna@calrato.example", "Anna-2026") { ID = 1 } };
            Wait(db.InserUserAsync(user));
            // The second insert reuses the same LoginData (ID 1), so the database refuses it. The
            // raw InsertAsync of that LoginData below is refused the same way.
            Assert.ThrowsAny<SQLite.SQLiteException>(() => Wait(db.InserUserAsync(new CalraToUserModel { LoginData = user.LoginData })));
            Wait(db.InsertMeetingAsync(new Meeting { IdOwner = 3, Title = "Kick-off" }));
            Assert.ThrowsAny<SQLite.SQLiteException>(() => Wait(db.InsertAsync(user.LoginData)));
            // Each meeting is inserted after a refused insert. If a refused insert broke the
            // connection, these rows would fail or be missing after the restart.
            Wait(db.InsertMeetingAsync(new Meeting { IdOwner = 3, Title = "Follow-up" }));
            Stop();

            Start();
            // The titles are sorted because the order in which GetMeetingsAsync returns rows is
            // not what is tested.
            Assert.Equal(new[] { "Follow-up", "Kick-off" }, Wait(Get<CalraToDbContext>().GetMeetingsAsync(3, 10, 0)).Select(x => x.Title).OrderBy(x => x));
        }

        [Fact]
        public void AppSettingsAreSavedAndReadBackAcrossStarts()
        {
            Start();
            // On a first start no user is kept, which shows as -1.
            Assert.Equal(-1, CalraToApp.AppSettings.KeepUserID);
            CalraToApp.AppSettings.Device.NotificationToken = "token-1";
            // Stop runs OnDestroy, which saves the settings, so the token has to come back from
            // the saved file.
            Stop();

            Start();
            Assert.Equal("token-1", CalraToApp.AppSettings.Device.NotificationToken);
        }

        [Fact]
        public void TextsLoadInTheChosenLanguageAndSwitchWithTheLanguageSetting()
        {
            Start();
            Assert.Equal("Synchronized", Local("txt_sync_completed"));
            // An unknown key gives an empty string, not the key itself.
            Assert.Equal("", Local("txt_no_such_key"));

            Get<ISettingsController>().UpdateSetting("languageIso", "cs-CZ");
            // The switch to Czech texts takes effect over later frames, hence the wait.
            Assert.True(Until(() => Local("txt_sync_completed") == "Synchronizováno", 10));
        }

        // An older local language file, or one without its version row, is replaced by the resource.
        [Theory]
        [InlineData("{\"RowKey\":\"languageVersion\",\"Czech\":\"0\",\"English\":\"0\"},")]
        [InlineData("")]
        public void AnOlderLocalLanguageFileIsReplacedByTheNewerResource(string version)
        {
            Start();
            // Start and Stop once so the offline folder exists and holds the app's own file, which
            // is then overwritten.
            Stop();
            File.WriteAllText(Path.Combine(PathManager.GetOfflineFolderPath(), "localizations.json"),
                "[" + version + "{\"RowKey\":\"txt_sync_completed\",\"Czech\":\"x\",\"English\":\"old\"}]");
            Start();
            Assert.Equal("Synchronized", Local("txt_sync_completed"));
        }

        // A system language that names no culture as the OS shows culture names (here in German): the default language stands.
        [Fact]
        public void TextsStartInTheDefaultLanguageWhenTheSystemLanguageMatchesNoCulture()
        {
            var ui = CultureInfo.CurrentUICulture;
            // The UI culture is set for this thread and as the default for new threads, so the
            // app's start reads German wherever it runs.
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("de-DE");
            try
            {
                Start();
                Assert.Equal("en-US", Get<ISettingsController>().GetSetting("languageIso").GetString());
                Assert.Equal("Synchronized", Local("txt_sync_completed"));
            }
            finally { CultureInfo.CurrentUICulture = ui; CultureInfo.DefaultThreadCurrentUICulture = null; }
        }

        [Fact]
        public void LogLinesAreKeptInTheDatabaseAndOldOnesDeleted()
        {
            Start();
            var logs = Get<ILogController>();
            string added = null;
            logs.OnLogAdded += (s, e) => added = e.Log.Message;
            // The warning reaches the log controller asynchronously; OnLogAdded is used to wait
            // for it.
            Debug.LogWarning("disk almost full");
            Assert.True(Until(() => added == "disk almost full", 10));
            // This row is dated 30 days back and written straight into the database, so it already
            // exists when the cleanup runs.
            var old = new LogModel { EventDate = DateTime.UtcNow.AddDays(-30), LogTypeStr = "Log", Message = "last month" };
            Wait(Get<CalraToDbContext>().InserLogEntryAsync(old));
            Assert.Contains(logs.GetAllLogs(), l => l.Message == "last month");

            // The deletion finishes over later frames. It must remove only the old row; the new
            // warning stays, stored with type "Warning".
            logs.DeleteOldLogsFromDB();
            Assert.True(Until(() => logs.GetAllLogs().All(l => l.Message != "last month"), 10));
            Assert.Equal("Warning", logs.GetAllLogs().Single(l => l.Message == "disk almost full").LogTypeStr);
        }
    }
}
