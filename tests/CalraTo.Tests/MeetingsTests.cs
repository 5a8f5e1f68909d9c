using System;
using System.Collections.Generic;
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
using CalraTo.MeetingsManagement.Views;
using CalraTo.ShareFilesManagement;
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
            D = M + "/m_MeetingDetail", E = "CurrentFolderView/m_EndMeetingDialog", S = "ShareFilesView", Tile = "/m_MeetingPrefab(Clone)", Item = S + "/m_RemoteFilesContent/m_RemoteFilePrefab(Clone)";
        static readonly KeyValuePair<string, string[]>[] s_Scenes = Specs("LoginScreen=CalraToApp,LoginView", "HomeScreen=UserMenuView,MeetingsView",
            "FilesScreen=CurrentFolderView,StatusBarView,PauseResumeDownload,OpenAnotherApp", "FileLinksScreen=ShareFilesView", "SettingsScreen=GeneralSettingsView,SettingsView");
        static readonly Dictionary<string, string[]> s_With = new Dictionary<string, string[]>(Specs(
            "SettingsView/m_ResetAppDialog=ResetAppView", "SettingsView/m_BtnGeneral=Image", "SettingsView/m_BtnTerms=Image", "SettingsView/m_BtnPrivacyPolicy=Image",
            "SettingsView/m_BugReportDialog=BugReportView", "MeetingsView/m_MeetingPrefab=MeetingView,Image",
            "MeetingsView/m_PlannedMeetingsContentObject=MeetingsView/m_BtnNewMeetingOnPlanned,MeetingsView/m_BtnLoadMorePlannedMeetings",
            "MeetingsView/m_HistoryMeetingsContentObject=MeetingsView/m_BtnNewMeetingOnHistory,MeetingsView/m_BtnLoadMoreHistoryMeetings",
            "MeetingsView/m_PlannedMeetingsObject=MeetingsView/m_PlannedMeetingsContentObject,MeetingsView/m_BtnHistoryOnPlannedMeetings",
            "MeetingsView/m_HistoryMeetingsObject=MeetingsView/m_HistoryMeetingsContentObject,MeetingsView/m_BtnPlannedOnHistoryMeetings",
            "MeetingsView/m_MeetingDetail/m_PresentationMeetingPrefab=PresentationMeetingView",
            "CurrentFolderView/m_FileGridPrefab=CalraToFileView", "CurrentFolderView/m_FileRowPrefab=CalraToFileView",
            "CurrentFolderView/m_UpToParentGridPrefab=Button,UpToParentView", "CurrentFolderView/m_UpToParentRowPrefab=Button,UpToParentView",
            "CurrentFolderView/m_FilesGridContent=ContentSizeFitter", "CurrentFolderView/m_FilesRowContent=ContentSizeFitter", "CurrentFolderView/m_EndMeetingDialog=EndMeetingView",
            "StatusBarView/m_SearchView/m_FilePrefab=CalraToFileView", "StatusBarView/m_SearchView/m_RowLayoutFilePrefab=CalraToFileView",
            "StatusBarView/m_SyncInfoObject=CalraToSyncInfoView", "StatusBarView/m_BtnSearch=Image", "StatusBarView/m_BtnToggleLayout=Image",
            "StatusBarView/m_SearchView/m_BtnClearSearch=Image", "StatusBarView/m_SearchView/m_BtnCloseSearch=Image", "StatusBarView/m_SearchView/m_InputSearchField=Text",
            "StatusBarView=Image", "OpenAnotherApp=Button",
            "ShareFilesView/m_RemoteFilePrefab=RemoteFileView", "ShareFilesView/m_BtnShareFiles=Text", "ShareFilesView/m_ShareFilesDialog=ShareFilesDialogView"));
        static readonly string[] s_Set =
        {
            "MeetingsView/m_HistoryMeetingsObject/m_BtnPlannedOnHistoryMeetings.m_IsActive=0", "MeetingsView/m_PlannedMeetingsObject.m_IsActive=0",
            "MeetingsView/m_MeetingDetail.m_IsActive=0", "MeetingsView/m_MeetingDetail/m_EditMeeting.m_IsActive=0",
            "StatusBarView/m_SearchView.m_FilesHolder=CurrentFolderView/m_FilesGridContent", "StatusBarView/m_SearchView.m_RowLayoutFilesHolder=CurrentFolderView/m_FilesRowContent",
            "StatusBarView/m_SearchView/m_InputSearchField.m_TextComponent=StatusBarView/m_SearchView/m_InputSearchField",
            "CurrentFolderView.m_BtnEndMeeting=StatusBarView/m_BtnEndMeeting", "CurrentFolderView/m_EndMeetingDialog.m_IsActive=0", "OpenAnotherApp.m_OnClick=OpenAnotherApp.OpenApp",
            "ShareFilesView/m_BtnCancelSending.m_IsActive=0", "ShareFilesView/m_ShareFilesDialog.m_IsActive=0",
            "ShareFilesView/m_SearchView.m_FilesHolder=ShareFilesView/m_RemoteFilesContent", "ShareFilesView/m_SearchView.m_IsActive=0",
            "SettingsView/m_BugReportDialog.m_MessageBox=SettingsView/m_MessageBox", "SettingsView/m_BugReportDialog.m_IsActive=0", "SettingsView/m_MessageBox.m_IsActive=0",
        };

        static KeyValuePair<string, string[]>[] Specs(params string[] specs) =>
            specs.Select(x => x.Split('=', 2)).Select(x => new KeyValuePair<string, string[]>(x[0], x[1].Split(',', StringSplitOptions.RemoveEmptyEntries))).ToArray();

        // The app as the player starts it, booted on the test's thread (the services' awaits resume in its frames).
        static void Boot()
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp", "LoginView" }, s_Scenes, s_With, s_Set);
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<ILocalizationController>()?.IsInitialized() == true, 10f));
        }

        // Signed in without the screens.
        static void Start()
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp" }, Specs("HomeScreen=", "FilesScreen="));
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<ILocalizationController>()?.IsInitialized() == true, 10f));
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

        // Starts a meeting, runs the PDF on the files screen (the OS app opens it; back in the app it is recorded), opens the end form.
        void StartAndEnd(string start)
        {
            const string Pdf = "CurrentFolderView/m_FilesGridContent/Price List.pdf/m_BtnRunPresentation";
            string opened = Path.Combine(m_Folder, "opened.txt");
            Environment.SetEnvironmentVariable("CALRATO_OPENED", opened);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Application.dataPath, "..", "..", "..", "stubs", "OsOpen") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Click(start, () => UnityPlayerLoop.Find(Pdf)?.GetComponent<Button>().interactable == true);
            Click(Pdf, () => File.Exists(opened));
            UnityPlayerLoop.Pause(true);
            UnityPlayerLoop.RunFrames(70);
            UnityPlayerLoop.Pause(false);
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<IMeetingsController>().IsPresentationMeetingCreated(), 10f));
            Click("StatusBarView/m_BtnEndMeeting", () => Active(E));
        }

        static void Click(string path, Func<bool> then)
        {
            Assert.True(UnityPlayerLoop.Click(path), path);
            Assert.True(UnityPlayerLoop.RunUntil(then, 20f), path);
            UnityPlayerLoop.RunFrames(3);
        }

        public void Dispose()
        {
            if (CalraToApp.Instance) Quit();
            Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        // Quits as the app does (its downloads stopped, then its OnDestroy finished), on the player's thread: the screens' views
        // go before the app's services are disposed.
        static void Quit()
        {
            var stopped = CalraToApp.Instance.StopAppActivity();
            UnityPlayerLoop.RunUntil(() => stopped.IsCompleted, 10f);
            bool done = false;
            CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            UnityPlayerLoop.Shutdown();
            UnityPlayerLoop.RunUntil(() => done, 10f);
        }

        // A run on the screens, signed in on the login screen, quit at its end.
        static void OnScreens(string user, string password, string list, Action test)
        {
            try
            {
                SignIn(user, password, list);
                test();
            }
            finally { if (CalraToApp.Instance) Quit(); }
        }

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
            Assert.True(UnityPlayerLoop.RunUntil(() => System.IO.File.Exists(opened), 10f));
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
        public void PlannedAndPastMeetingsAreListedSwitchedAndLoadedMore() => OnScreens("petr@calrato.example", "Petr-2026", H, () =>
        {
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
        });

        [Fact]
        public void MeetingDetailShowsItsPresentationsAndAnEditIsPatchedOnTheServer() => OnScreens("anna@calrato.example", "Anna-2026", H, () =>
        {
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
            Click(D + "/m_EditMeeting/m_BtnSave", () => !Active(D + "/m_EditMeeting"));
            Assert.Equal("Call back in January", (string)meeting["NextSteps"]);
            Assert.Equal("Kick-off with Škoda Auto", (string)meeting["Title"]);

            Click(D + "/m_CloseMeetingDetailButton", () => !Active(D));
        });

        // A meeting started from a planned CRM meeting: the end form starts from its texts, the export is marked done.
        [Fact]
        public void PlannedMeetingIsEndedFromItsTextsAndItsExportMarkedDone() => OnScreens("sarah@calrato.example", "Sarah-2026", H, () =>
        {
            Click(M + "/m_HistoryMeetingsObject/m_BtnPlannedOnHistoryMeetings", () => Shown(P + Tile + "/m_Title") == "New product line");
            StartAndEnd(P + Tile + "/m_DetailButton");
            Assert.Equal("New product line", Shown(E + "/m_InputMeetingName"));
            UnityPlayerLoop.TypeText(E + "/m_InputMeetingResults", "Order placed");
            Click(E + "/m_BtnSaveMeeting", () => Active(M) && !Get<IMeetingsController>().IsSyncing());

            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "New product line");
            Assert.Equal("Order placed", (string)uploaded["Results"]);
            Assert.Equal(102, (int)uploaded["PresentationMeetings"][0]["IdContentMetadata"]);
            Assert.Equal("00U7Q000002abcEUAQ", (string)uploaded["Exports"][0]["CrmKey"]);
            Assert.Contains("Salesforce:00U7Q000002abcEUAQ", m_Server.State.DoneCrmEvents);
            Assert.True(UnityPlayerLoop.RunUntil(() => Texts<MeetingView>(P, "m_Title").FirstOrDefault() == "Training", 20f));
        });

        // An ad hoc meeting: the file opened is recorded, the end form's texts and the chosen shared files are uploaded.
        [Fact]
        public void AdHocMeetingIsUploadedWithTheOpenedFileAndTheChosenFiles() => OnScreens("anna@calrato.example", "Anna-2026", H, () =>
        {
            StartAndEnd(H + "/m_BtnNewMeetingOnHistory");

            UnityPlayerLoop.TypeText(E + "/m_InputMeetingName", "Visit at Acme");
            UnityPlayerLoop.TypeText(E + "/m_InputMeetingNextSteps", "Send the offer");
            Click(E + "/m_BtnShareFiles", () => Shown(Item + "#2/m_TxtFileName") == "Price List.pdf");
            UnityPlayerLoop.Click(Item + "#2/m_TglSelected");
            Click(S + "/m_BtnShareFiles", () => Active(S + "/m_ShareFilesDialog"));
            UnityPlayerLoop.TypeText(S + "/m_ShareFilesDialog/m_InputTo", "john.doe@customer.example");
            Click(S + "/m_ShareFilesDialog/m_BtnSend", () => Active(E));
            Assert.Equal("1 Selected", Shown(E + "/m_TxtShareFilesButton"));
            Assert.Equal("Visit at Acme", Shown(E + "/m_InputMeetingName"));
            Click(E + "/m_BtnSaveMeeting", () => Shown(H + Tile + "/m_Title") == "Visit at Acme");

            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "Visit at Acme");
            Assert.Equal("Send the offer", (string)uploaded["NextSteps"]);
            Assert.Equal(102, (int)uploaded["PresentationMeetings"][0]["IdContentMetadata"]);
            Assert.True((int)uploaded["PresentationMeetings"][0]["DurationInSeconds"] >= 1);
            Assert.Equal("john.doe@customer.example", (string)uploaded["SharedContent"]["To"]);
            Assert.Equal(102, (int)uploaded["SharedContent"]["IdContents"][0]);
        });

        // The shared-files screen: listed, searched by name, chosen and carried back (counted in the share button's wordings), cancelled.
        [Fact]
        public void SharedFilesAreSearchedChosenAndCancelled() => OnScreens("anna@calrato.example", "Anna-2026", H, () =>
        {
            StartAndEnd(H + "/m_BtnNewMeetingOnHistory");
            Click(E + "/m_BtnShareFiles", () => Texts<RemoteFileView>(S, "m_TxtFileName").Length == 6);
            Assert.Equal(new[] { "Presentation", "PDF", "Document", "PDF", "Video", "Document" }, Texts<RemoteFileView>(S, "m_TxtFileType"));

            Click(S + "/m_BtnSearch", () => Active(S + "/m_SearchView"));
            UnityPlayerLoop.TypeText(S + "/m_SearchView/m_InputSearchField", "kampane");
            Assert.True(UnityPlayerLoop.RunUntil(() => Texts<RemoteFileView>(S, "m_TxtFileName").SequenceEqual(new[] { "Ukázka Kampaně.mp4" }), 10f));
            UnityPlayerLoop.Click(Item + "#5/m_TglSelected");
            Click(S + "/m_SearchView/m_BtnCloseSearch", () => Texts<RemoteFileView>(S, "m_TxtFileName").Length == 6 && !Active(S + "/m_SearchView"));
            UnityPlayerLoop.Click(Item + "#2/m_TglSelected");
            Assert.Equal("2/6", Shown(S + "/m_TxtSelectedFiles"));
            Click(S + "/m_BtnShareFiles", () => Active(S + "/m_ShareFilesDialog"));
            Click(S + "/m_ShareFilesDialog/m_BtnSend", () => Active(E));
            Assert.Equal("2 files", Shown(E + "/m_TxtShareFilesButton"));
            Assert.Equal(new[] { 102, 105 }, Get<IRemoteFilesController>().GetShareFilesConnector().GetSharedContent().IdContents);

            Click(E + "/m_BtnShareFiles", () => Shown(S + "/m_TxtSelectedFiles") == "2/6");
            UnityPlayerLoop.Click(S + "/m_TglSelectAll");
            Click(S + "/m_BtnShareFiles", () => Active(S + "/m_ShareFilesDialog"));
            Click(S + "/m_ShareFilesDialog/m_BtnSend", () => Active(E));
            Assert.Equal("6 to send", Shown(E + "/m_TxtShareFilesButton"));

            Click(E + "/m_BtnShareFiles", () => Shown(S + "/m_TxtSelectedFiles") == "6/6");
            UnityPlayerLoop.Click(S + "/m_TglSelectAll");
            Assert.True(Active(S + "/m_BtnCancelSending"));
            Click(S + "/m_BtnCancelSending", () => Active(E));
            Assert.Equal("Share files", Shown(E + "/m_TxtShareFilesButton"));
        });

        // The bug-report window of the settings screen: the logs zipped and sent with the description, the answer in the message box.
        [Fact]
        public void BugReportIsSentFromItsWindowAndAServerErrorIsShown() => OnScreens("anna@calrato.example", "Anna-2026", H, () =>
        {
            const string Window = "SettingsView/m_BugReportDialog", Message = "SettingsView/m_MessageBox";
            Click("UserMenuView/m_BtnSettings", () => Active("SettingsView"));
            Click("SettingsView/m_BtnBugReport", () => Active(Window));
            Debug.LogError("Sync stopped at 40 %");
            UnityPlayerLoop.TypeText(Window + "/m_InputDescription", "Sync stops halfway");
            Click(Window + "/m_BtnSendBugReport", () => Active(Message));
            Assert.Equal("The report was sent. Thank you.", Shown(Message + "/m_TxtMessage"));
            Assert.False(Active(Window));
            var report = m_Server.State.BugReports.Values.Single(x => (string)x["Description"] == "Sync stops halfway");
            Assert.Equal(1, (int)report["IdAccount"]);
            Assert.True((long)report["AttachmentSize"] > 0);

            Click(Message + "/m_BtnOk", () => !Active(Message));
            Click("SettingsView/m_BtnBugReport", () => Active(Window));
            Assert.Equal("", Shown(Window + "/m_InputDescription"));
            Click(Window + "/m_BtnSendBugReport", () => Active(Message));
            Assert.Equal("The report could not be sent.", Shown(Message + "/m_TxtMessage"));
        });
    }
}
