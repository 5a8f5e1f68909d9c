using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.Api;
using CalraTo.App;
using CalraTo.BugReportManagement;
using CalraTo.Data;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.LocalizationManagement;
using CalraTo.MeetingsManagement;
using CalraTo.Shared;
using CalraTo.UserManagement;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // Meetings and bug reports through the app as CalraToApp starts it, against the server stand-in.
    [Collection("PlayerLoop")]
    public class MeetingsTests : IDisposable
    {
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-meetings-" + Guid.NewGuid().ToString("N"));
        readonly ServerHost m_Server;

        public MeetingsTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
            m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;
        }

        // The app as the player starts it, booted on the test's thread (the services' awaits resume in its frames), signed in.
        static void Start()
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp" }, new[] { Scene("HomeScreen"), Scene("FilesScreen") });
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<ILocalizationController>()?.IsInitialized() == true, 10f));
            Assert.True(Run(() => Get<IUserManager>().LoginUserAsync("anna@calrato.example", "Anna-2026", false)).SuccesfullyLoggedIn);
        }

        public void Dispose()
        {
            bool done = false;
            if (CalraToApp.Instance) CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            UnityPlayerLoop.Shutdown();
            UnityPlayerLoop.RunUntil(() => done, 10f);
            Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        static System.Collections.Generic.KeyValuePair<string, string[]> Scene(string name) => new System.Collections.Generic.KeyValuePair<string, string[]>(name, new string[0]);

        internal static T Get<T>() => DependencyInjectionService.GetService<T>();

        static T Run<T>(Func<Task<T>> action)
        {
            var task = action();
            Assert.True(UnityPlayerLoop.RunUntil(() => task.IsCompleted, 20f));
            return task.GetAwaiter().GetResult();
        }

        static void Run(Func<Task> action) => Run(async () => { await action(); return 0; });

        [Fact]
        public void EndedMeetingIsUploadedWithItsPresentationAndListedInHistory()
        {
            Start();
            var meetings = Get<IMeetingsController>();
            var statistics = Get<IMeetingStatisticsController>();
            meetings.StartMeeting();
            statistics.StartPresentationMeeting(101, 2, "Product Overview.pptx");
            Assert.True(UnityPlayerLoop.RunUntil(() => statistics.ActivePresentationMeeting.LocalDbId > 0, 10f));
            statistics.CreatePresentationStatictic(PresentationStatisticsActionsEnum.Open, 101, 2);
            statistics.CreatePresentationStatictic(PresentationStatisticsActionsEnum.GoToSlide, 101, 2, 3);
            Run(() => statistics.ClosePresentationMeeting());
            meetings.AddPresentationMeetingsFromViewer(statistics.PresentationMeetings);
            Run(() => meetings.CloseMeeting("Visit at Acme", "Demo of the 2027 line", "Send the offer", "Interested"));

            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "Visit at Acme");
            Assert.Equal(1, (int)uploaded["IdOwner"]);
            var listed = Run(() => meetings.GetMeetings(false, 10, 0)).Single(x => x.Title == "Visit at Acme");
            Assert.Equal((int)uploaded["Id"], listed.Id);
            Assert.True(listed.Synced);
            var shown = listed.PresentationMeetings.Single();
            Assert.Equal(101, shown.IdContentMetadata);
            Assert.Equal(new[] { PresentationStatisticsActionsEnum.Open, PresentationStatisticsActionsEnum.GoToSlide }, shown.PresentationStatistics.Select(x => x.Action));
            Assert.Equal(listed.Id, Run(() => meetings.GetDbMeetings(false, 10, 0)).Single(x => x.Title == "Visit at Acme").Id);
        }

        // A file shown in the OS app while the app waits in the background (the player's pause and resume) is recorded.
        internal static void ShowInTheOsApp(string name)
        {
            string opened = Path.Combine(Application.persistentDataPath, "opened.txt");
            Environment.SetEnvironmentVariable("CALRATO_OPENED", opened);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Application.dataPath, "..", "..", "..", "stubs", "OsOpen") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            var files = Get<ICalraToFileManager>();
            Assert.True(UnityPlayerLoop.RunUntil(() => files.RootFolder != null, 10f));
            files.Open(files.GetAllFilesUnderFolder(files.RootFolder).Single(x => x.Model.Name == name));
            Assert.True(UnityPlayerLoop.RunUntil(() => File.Exists(opened), 10f));
            UnityPlayerLoop.Pause(true);
            UnityPlayerLoop.Pause(false);
        }

        [Fact]
        public void MeetingLeftOpenAtQuitIsRecoveredFromItsBackupAtTheNextSignIn()
        {
            Start();
            Get<IMeetingsController>().StartMeeting();
            ShowInTheOsApp("Price List.pdf");
            Assert.True(UnityPlayerLoop.RunUntil(() => Task.Run(() => Get<CalraToDbContext>().GetMeetinBackup()).Result != null, 10f));
            bool done = false;
            CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            CalraToApp.Instance.ExitApplication();
            Assert.True(UnityPlayerLoop.RunUntil(() => done, 10f));

            Start();
            Assert.True(UnityPlayerLoop.RunUntil(() => m_Server.State.Meetings.Any(x => ((string)x["Description"])?.EndsWith("Recovered from backup.") == true), 20f));
            var recovered = m_Server.State.Meetings.Single(x => ((string)x["Description"]).EndsWith("Recovered from backup."));
            Assert.Equal(102, (int)recovered["PresentationMeetings"][0]["IdContentMetadata"]);
            Assert.Null(Run(() => Get<CalraToDbContext>().GetMeetinBackup()));
        }

        [Fact]
        public void BugReportIsSentWithTheLogsAttached()
        {
            Start();
            bool completed = false;
            Action done = () => completed = true;
            ApiManager.OnSendBugReportCompleted += done;
            try
            {
                Debug.LogError("Sync stopped at 40 %");
                Run(() => Get<IBugReportController>().SendBugReportAsync("Sync stops halfway"));
                Assert.True(completed);
            }
            finally { ApiManager.OnSendBugReportCompleted -= done; }
            var report = m_Server.State.BugReports.Values.Single(x => (string)x["Description"] == "Sync stops halfway");
            Assert.Equal(1, (int)report["IdAccount"]);
            Assert.True((long)report["AttachmentSize"] > 0);
        }
    }
}
