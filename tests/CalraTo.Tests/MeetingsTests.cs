using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.Api;
using CalraTo.App;
using CalraTo.BugReportManagement;
using CalraTo.LocalizationManagement;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.MeetingsManagement;
using CalraTo.MeetingsManagement.Views;
using CalraTo.ShareFilesManagement;
using CalraTo.ShareFilesManagement.Models;
using CalraTo.ShareFilesManagement.Views;
using CalraTo.Shared;
using CalraTo.UserManagement;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using UnityEngine.UI;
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

        // The scenes and prefabs as the README's start command gives them.
        const string M = "MeetingsView", P = M + "/m_PlannedMeetingsObject/m_PlannedMeetingsContentObject", H = M + "/m_HistoryMeetingsObject/m_HistoryMeetingsContentObject",
            D = M + "/m_MeetingDetail", E = "EndMeetingView", S = "ShareFilesView", Tile = "/m_MeetingPrefab(Clone)", File = S + "/m_RemoteFilesContent/m_RemoteFilePrefab(Clone)";
        static readonly KeyValuePair<string, string[]>[] s_Scenes = Specs("LoginScreen=LoginView", "HomeScreen=UserMenuView,MeetingsView", "FilesScreen=EndMeetingView",
            "FileLinksScreen=ShareFilesView", "SettingsScreen=GeneralSettingsView,BugReportView,MessageBoxView");
        static readonly Dictionary<string, string[]> s_With = new Dictionary<string, string[]>(Specs(
            "MeetingsView/m_MeetingPrefab=MeetingView,Image", "MeetingsView/m_BtnPlannedOnHistoryMeetings=inactive",
            "MeetingsView/m_PlannedMeetingsContentObject=MeetingsView/m_BtnNewMeetingOnPlanned,MeetingsView/m_BtnLoadMorePlannedMeetings",
            "MeetingsView/m_HistoryMeetingsContentObject=MeetingsView/m_BtnNewMeetingOnHistory,MeetingsView/m_BtnLoadMoreHistoryMeetings",
            "MeetingsView/m_PlannedMeetingsObject=MeetingsView/m_PlannedMeetingsContentObject,MeetingsView/m_BtnHistoryOnPlannedMeetings,inactive",
            "MeetingsView/m_HistoryMeetingsObject=MeetingsView/m_HistoryMeetingsContentObject,MeetingsView/m_BtnPlannedOnHistoryMeetings",
            "MeetingsView/m_MeetingDetail=inactive", "MeetingsView/m_MeetingDetail/m_PresentationMeetingPrefab=PresentationMeetingView", "MeetingsView/m_MeetingDetail/m_EditMeeting=inactive",
            "ShareFilesView/m_RemoteFilePrefab=RemoteFileView", "ShareFilesView/m_BtnShareFiles=Text", "ShareFilesView/m_BtnCancelSending=inactive",
            "ShareFilesView/m_ShareFilesDialog=ShareFilesDialogView,inactive", "ShareFilesView/m_SearchView=m_FilesHolder=ShareFilesView/m_RemoteFilesContent,inactive",
            "BugReportView=m_MessageBox=MessageBoxView", "MessageBoxView=inactive"));

        static KeyValuePair<string, string[]>[] Specs(params string[] specs) =>
            specs.Select(x => x.Split('=', 2)).Select(x => new KeyValuePair<string, string[]>(x[0], x[1].Split(','))).ToArray();

        // The app as the player starts it, booted on the test's thread (the services' awaits resume in its frames).
        static void Boot()
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp", "LoginView" }, s_Scenes, s_With);
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<ILocalizationController>()?.IsInitialized() == true, 10f));
        }

        // Signed in without the screens.
        static void Start()
        {
            Boot();
            Assert.True(Run(() => Get<IUserManager>().LoginUserAsync("anna@calrato.example", "Anna-2026", false)).SuccesfullyLoggedIn);
        }

        // Signed in on the login screen: the home screen with its meetings listed (the first page after the sync).
        static void SignIn(string user, string password, string list)
        {
            Boot();
            UnityPlayerLoop.TypeText("LoginView/m_UsernameInput", user);
            UnityPlayerLoop.TypeText("LoginView/m_PasswordInput", password);
            UnityPlayerLoop.Click("LoginView/m_LoginButton");
            Assert.True(UnityPlayerLoop.RunUntil(() => Shown(list + Tile + "/m_Title") != "" && Get<IMeetingsController>().IsSyncing() == false, 20f));
            UnityPlayerLoop.RunFrames(10);
        }

        static string Shown(string path) => UnityPlayerLoop.Find(path)?.GetComponent<Text>()?.text ?? UnityPlayerLoop.Find(path)?.GetComponent<InputField>()?.text ?? "";

        static bool Active(string path) => UnityPlayerLoop.Find(path)?.activeInHierarchy == true;

        // The texts of the tiles (meetings, presentations of a meeting) shown in a list.
        static string[] Texts<T>(string list, string text) where T : Component =>
            (UnityPlayerLoop.Find(list)?.GetComponentsInChildren<T>() ?? new T[0]).Select(x => x.transform.Find(text).GetComponent<Text>().text).ToArray();

        static void Click(string path, Func<bool> then)
        {
            Assert.True(UnityPlayerLoop.Click(path), path);
            Assert.True(UnityPlayerLoop.RunUntil(then, 20f), path);
            UnityPlayerLoop.RunFrames(3);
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

        static T Get<T>() => DependencyInjectionService.GetService<T>();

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

        [Fact]
        public void PlannedAndPastMeetingsAreListedSwitchedAndLoadedMore()
        {
            SignIn("petr@calrato.example", "Petr-2026", H);
            Assert.Equal(new[] { "Demo at Brno Trade Fair" }, Texts<MeetingView>(H, "m_Title"));
            Assert.False(Active(H + "/m_BtnLoadMoreHistoryMeetings"));

            Click(M + "/m_HistoryMeetingsObject/m_BtnPlannedOnHistoryMeetings", () => Texts<MeetingView>(P, "m_Title").All(x => x != ""));
            Assert.False(Active(H));
            Assert.Equal(new[] { "Service check", "Product presentation", "Contract signing", "Offer review", "Fleet demo" }, Texts<MeetingView>(P, "m_Title"));
            Click(P + "/m_BtnLoadMorePlannedMeetings", () => Texts<MeetingView>(P, "m_Title").Length == 7);
            Assert.Equal(new[] { "Price talks", "Year plan" }, Texts<MeetingView>(P, "m_Title").Skip(5));
            Assert.False(Active(P + "/m_BtnLoadMorePlannedMeetings"));

            Click(M + "/m_PlannedMeetingsObject/m_BtnHistoryOnPlannedMeetings", () => Active(H));
            Assert.False(Active(P));
        }

        [Fact]
        public void MeetingDetailShowsItsPresentationsAndAnEditIsPatchedOnTheServer()
        {
            SignIn("anna@calrato.example", "Anna-2026", H);
            Assert.Equal(10, Texts<MeetingView>(H, "m_Title").Length);
            Click(H + "/m_BtnLoadMoreHistoryMeetings", () => Texts<MeetingView>(H, "m_Title").Length == 13);
            Assert.Equal("Meeting at Prusa", Texts<MeetingView>(H, "m_Title").Last());
            Assert.False(Active(H + "/m_BtnLoadMoreHistoryMeetings"));

            Click(H + Tile + "#2/m_DetailButton", () => Active(D));
            Assert.Equal("Kick-off with Škoda Auto", Shown(D + "/m_MeetingTitle"));
            Assert.Equal(new[] { "Start meeting", "Product Overview.pptx", "End meeting" }, Texts<PresentationMeetingView>(D, "m_EventName"));
            Assert.Equal(new[] { "", "45 m. 0 s.", "" }, Texts<PresentationMeetingView>(D, "m_EventDuration"));

            var meeting = m_Server.State.Meetings.Single(x => (int)x["Id"] == 501);
            Click(D + "/m_EditMeetingButton", () => Active(D + "/m_EditMeeting"));
            Assert.Equal("Send price list", Shown(D + "/m_EditMeeting/m_MeetingNextSteps"));
            UnityPlayerLoop.TypeText(D + "/m_EditMeeting/m_MeetingTitle", "Kick-off at Škoda");
            Click(D + "/m_EditMeeting/m_BtnClose", () => !Active(D + "/m_EditMeeting"));
            Click(D + "/m_EditMeetingButton", () => Active(D + "/m_EditMeeting"));
            Assert.Equal("Kick-off with Škoda Auto", Shown(D + "/m_EditMeeting/m_MeetingTitle"));
            UnityPlayerLoop.TypeText(D + "/m_EditMeeting/m_MeetingNextSteps", "Call back in January");
            Click(D + "/m_EditMeeting/m_BtnSave", () => (string)meeting["NextSteps"] == "Call back in January");
            Assert.False(Active(D + "/m_EditMeeting"));
            Assert.Equal("Kick-off with Škoda Auto", (string)meeting["Title"]);

            Click(D + "/m_CloseMeetingDetailButton", () => !Active(D));
        }

        // A meeting started from a planned CRM meeting: the end form starts from its texts, the export is marked done.
        [Fact]
        public void PlannedMeetingIsEndedFromItsTextsAndItsExportMarkedDone()
        {
            SignIn("sarah@calrato.example", "Sarah-2026", H);
            Click(M + "/m_HistoryMeetingsObject/m_BtnPlannedOnHistoryMeetings", () => Shown(P + Tile + "/m_Title") == "New product line");
            Click(P + Tile + "/m_DetailButton", () => Active(E));
            Assert.Equal("New product line", Shown(E + "/m_InputMeetingName"));
            UnityPlayerLoop.TypeText(E + "/m_InputMeetingResults", "Order placed");
            Click(E + "/m_BtnSaveMeeting", () => Active(M) && !Get<IMeetingsController>().IsSyncing());

            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "New product line");
            Assert.Equal("Order placed", (string)uploaded["Results"]);
            Assert.Equal("00U7Q000002abcEUAQ", (string)uploaded["Exports"][0]["CrmKey"]);
            Assert.Contains("Salesforce:00U7Q000002abcEUAQ", m_Server.State.DoneCrmEvents);
            Assert.True(UnityPlayerLoop.RunUntil(() => Texts<MeetingView>(P, "m_Title").FirstOrDefault() == "Training", 20f));
        }

        // An ad hoc meeting: the file opened is recorded, the end form's texts and the chosen shared files are uploaded.
        [Fact]
        public void AdHocMeetingIsUploadedWithTheOpenedFileAndTheChosenFiles()
        {
            SignIn("anna@calrato.example", "Anna-2026", H);
            Click(H + "/m_BtnNewMeetingOnHistory", () => Active(E));
            string opened = Path.Combine(m_Folder, "opened.txt");
            Environment.SetEnvironmentVariable("CALRATO_OPENED", opened);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Application.dataPath, "..", "..", "..", "stubs", "OsOpen") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            var files = Get<ICalraToFileManager>();
            files.Open(files.GetAllFilesUnderFolder(files.RootFolder).Single(x => x.Model.Id == 102));
            Assert.True(UnityPlayerLoop.RunUntil(() => System.IO.File.Exists(opened), 10f));
            UnityPlayerLoop.Pause(true);
            UnityPlayerLoop.Pause(false);
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<IMeetingsController>().IsPresentationMeetingCreated(), 10f));

            UnityPlayerLoop.TypeText(E + "/m_InputMeetingName", "Visit at Acme");
            UnityPlayerLoop.TypeText(E + "/m_InputMeetingNextSteps", "Send the offer");
            Click(E + "/m_BtnShareFiles", () => Shown(File + "#2/m_TxtFileName") == "Price List.pdf");
            UnityPlayerLoop.Click(File + "#2/m_TglSelected");
            Click(S + "/m_BtnShareFiles", () => Active(S + "/m_ShareFilesDialog"));
            UnityPlayerLoop.TypeText(S + "/m_ShareFilesDialog/m_InputTo", "john.doe@customer.example");
            Click(S + "/m_ShareFilesDialog/m_BtnSend", () => Active(E));
            Assert.Equal("1 Selected", Shown(E + "/m_TxtShareFilesButton"));
            Assert.Equal("Visit at Acme", Shown(E + "/m_InputMeetingName"));
            Click(E + "/m_BtnSaveMeeting", () => Shown(H + Tile + "/m_Title") == "Visit at Acme");

            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "Visit at Acme");
            Assert.Equal("Send the offer", (string)uploaded["NextSteps"]);
            Assert.Equal(102, (int)uploaded["PresentationMeetings"][0]["IdContentMetadata"]);
            Assert.Equal("john.doe@customer.example", (string)uploaded["SharedContent"]["To"]);
            Assert.Equal(102, (int)uploaded["SharedContent"]["IdContents"][0]);
        }

        // The shared-files screen: listed, searched by name, chosen and carried back (counted in the share button's wordings), cancelled.
        [Fact]
        public void SharedFilesAreSearchedChosenAndCancelled()
        {
            SignIn("anna@calrato.example", "Anna-2026", H);
            Click(H + "/m_BtnNewMeetingOnHistory", () => Active(E));
            Click(E + "/m_BtnShareFiles", () => Texts<RemoteFileView>(S, "m_TxtFileName").Length == 2);
            Assert.Equal(new[] { "Presentation", "PDF" }, Texts<RemoteFileView>(S, "m_TxtFileType"));

            Click(S + "/m_BtnSearch", () => Active(S + "/m_SearchView"));
            UnityPlayerLoop.TypeText(S + "/m_SearchView/m_InputSearchField", "PRICE");
            Assert.True(UnityPlayerLoop.RunUntil(() => Texts<RemoteFileView>(S, "m_TxtFileName").SequenceEqual(new[] { "Price List.pdf" }), 10f));
            Click(S + "/m_SearchView/m_BtnCloseSearch", () => Active(File + "#1") && !Active(S + "/m_SearchView"));

            UnityPlayerLoop.Click(S + "/m_TglSelectAll");
            Assert.Equal("2/2", Shown(S + "/m_TxtSelectedFiles"));
            Click(S + "/m_BtnShareFiles", () => Active(S + "/m_ShareFilesDialog"));
            Click(S + "/m_ShareFilesDialog/m_BtnSend", () => Active(E));
            Assert.Equal("2 files", Shown(E + "/m_TxtShareFilesButton"));

            Click(E + "/m_BtnShareFiles", () => Shown(S + "/m_TxtSelectedFiles") == "2/2");
            UnityPlayerLoop.Click(S + "/m_TglSelectAll");
            Click(S + "/m_BtnCancelSending", () => Active(E));
            Assert.Equal("Share files", Shown(E + "/m_TxtShareFilesButton"));

            Get<IRemoteFilesController>().GetShareFilesConnector().InsertShareFilesData(new SharedContent(null, null, null, new[] { 101, 102, 103, 104, 105 }));
            UnityPlayerLoop.Find(E).SetActive(false);
            UnityPlayerLoop.Find(E).SetActive(true);
            Assert.Equal("5 to send", Shown(E + "/m_TxtShareFilesButton"));
        }

        // The bug-report window: the logs zipped and sent with the description, the answer in the message box.
        [Fact]
        public void BugReportIsSentFromItsWindowAndAServerErrorIsShown()
        {
            SignIn("anna@calrato.example", "Anna-2026", H);
            Click("UserMenuView/m_BtnSettings", () => Active("BugReportView"));
            Debug.LogError("Sync stopped at 40 %");
            UnityPlayerLoop.TypeText("BugReportView/m_InputDescription", "Sync stops halfway");
            Click("BugReportView/m_BtnSendBugReport", () => Active("MessageBoxView"));
            Assert.Equal("The report was sent. Thank you.", Shown("MessageBoxView/m_TxtMessage"));
            Assert.False(Active("BugReportView"));
            var report = m_Server.State.BugReports.Values.Single(x => (string)x["Description"] == "Sync stops halfway");
            Assert.Equal(1, (int)report["IdAccount"]);
            Assert.True((long)report["AttachmentSize"] > 0);

            Click("MessageBoxView/m_BtnOk", () => !Active("MessageBoxView"));
            UnityPlayerLoop.Find("BugReportView").SetActive(true);
            Assert.Equal("", Shown("BugReportView/m_InputDescription"));
            Click("BugReportView/m_BtnSendBugReport", () => Active("MessageBoxView"));
            Assert.Equal("The report could not be sent.", Shown("MessageBoxView/m_TxtMessage"));
        }
    }
}
