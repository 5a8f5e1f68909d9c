/*
 * Drives meetings and bug reports through the UI and through the meetings, statistics and API
 * services, against the test server started by the constructor. Each test checks what the views
 * show as well as what ServerHost.State recorded. OnHome and StartAndEnd are the UI routes most
 * tests share: sign in up to a listed home screen, then start a meeting, run the PDF in the OS
 * opener, come back and open the end form. Tests signed in with other test accounts get those
 * accounts' meeting lists and CRM data from the server.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.Api;
using CalraTo.App;
using CalraTo.Data;
using CalraTo.MeetingsManagement;
using CalraTo.MeetingsManagement.Views;
using CalraTo.ShareFilesManagement;
using CalraTo.ShareFilesManagement.Views;
using CalraTo.Shared;
using CalraTo.UserManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // Meetings and bug reports through the app as CalraToApp starts it, against the server stand-in.
    [Collection("PlayerLoop")]
    public class MeetingsTests : LocalDataServices
    {
        /// <summary>
        /// M is the meetings view, P and H its planned and history lists, D the detail panel, E the
        /// end-meeting dialog and S the share-files view. Tile and Item are the cloned prefabs in
        /// those lists and are appended to a list path.
        /// </summary>
        const string M = "MeetingsView", P = M + "/m_PlannedMeetingsObject/m_PlannedMeetingsContentObject", H = M + "/m_HistoryMeetingsObject/m_HistoryMeetingsContentObject",
            D = M + "/m_MeetingDetail", E = "CurrentFolderView/m_EndMeetingDialog", S = "ShareFilesView", Tile = "/m_MeetingPrefab(Clone)", Item = S + "/m_RemoteFilesContent/m_RemoteFilePrefab(Clone)";

        public MeetingsTests() : base(true) { }

        // Signed in on the login screen: the home screen with its meetings listed (the first page after the sync).
        static void OnHome(string user = "anna@calrato.example", string password = "Anna-2026")
        {
            Start("LoginView");
            SignIn(user, password);
            // The first history tile having a title, with sync over, is the sign that the home
            // screen has its first page.
            Assert.True(Until(() => Text(H + Tile + "/m_Title") != "" && Get<IMeetingsController>().IsSyncing() == false));
            // These extra frames let the views lay out the tiles before tests read them.
            UnityPlayerLoop.RunFrames(10);
        }

        // The texts of the tiles (meetings, presentations of a meeting) shown in a list.
        static string[] Texts<T>(string list, string text) where T : Component =>
            (Find(list)?.GetComponentsInChildren<T>() ?? new T[0]).Select(x => x.transform.Find(text).GetComponent<Text>().text).ToArray();

        // Starts a meeting, runs the PDF on the files screen (the OS app opens it; back in the app it is recorded), opens the end form.
        static void StartAndEnd(string start)
        {
            const string Pdf = Grid + "Price List.pdf/m_BtnRunPresentation";
            string opened = OsOpener();
            // The PDF's run button becoming interactable shows the files screen is ready for the
            // meeting.
            Click(start, () => Find(Pdf)?.GetComponent<Button>().interactable == true);
            // The opener's file appearing shows the PDF was handed to the OS app.
            Click(Pdf, () => File.Exists(opened));
            // The pause and resume are how the app sees the user come back from the OS app. Only
            // after that is the presentation recorded, which the wait below checks.
            UnityPlayerLoop.Pause(true);
            UnityPlayerLoop.RunFrames(70);
            UnityPlayerLoop.Pause(false);
            Assert.True(Until(() => Get<IMeetingsController>().IsPresentationMeetingCreated(), 10f));
            Click("StatusBarView/m_BtnEndMeeting", () => Active(E));
        }

        [Fact]
        public void EndedMeetingIsUploadedWithItsPresentationAndListedInHistory()
        {
            SignedIn();
            var meetings = Get<IMeetingsController>();
            var statistics = Get<IMeetingStatisticsController>();
            meetings.StartMeeting();
            // 101 is the content id; it comes back below as the presentation's IdContentMetadata.
            statistics.StartPresentationMeeting(101, 2, "Product Overview.pptx");
            // The presentation meeting must have its database row before statistics are added to
            // it.
            Assert.True(Until(() => statistics.ActivePresentationMeeting.LocalDbId > 0, 10f));
            statistics.CreatePresentationStatictic(PresentationStatisticsActionsEnum.Open, 101, 2);
            statistics.CreatePresentationStatictic(PresentationStatisticsActionsEnum.GoToSlide, 101, 2, 3);
            Wait(statistics.ClosePresentationMeeting());
            // The viewer's presentation meetings are handed to the meetings controller before
            // CloseMeeting, so the uploaded meeting carries them.
            meetings.AddPresentationMeetingsFromViewer(statistics.PresentationMeetings);
            Wait(meetings.CloseMeeting("Visit at Acme", "Demo of the 2027 line", "Send the offer", "Interested"));

            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "Visit at Acme");
            Assert.Equal(1, (int)uploaded["IdOwner"]);
            var listed = Wait(meetings.GetMeetings(false, 10, 0)).Single(x => x.Title == "Visit at Acme");
            // The local list has the server's id and Synced set, and the database row has the same
            // id, so the upload's answer was written back locally.
            Assert.Equal((int)uploaded["Id"], listed.Id);
            Assert.True(listed.Synced);
            var shown = listed.PresentationMeetings.Single();
            Assert.Equal(101, shown.IdContentMetadata);
            Assert.Equal(new[] { PresentationStatisticsActionsEnum.Open, PresentationStatisticsActionsEnum.GoToSlide }, shown.PresentationStatistics.Select(x => x.Action));
            Assert.Equal(listed.Id, Wait(meetings.GetDbMeetings(false, 10, 0)).Single(x => x.Title == "Visit at Acme").Id);
        }

        [Fact]
        public void MeetingLeftOpenAtQuitIsRecoveredFromItsBackupAtTheNextSignIn()
        {
            SignedIn();
            Get<IMeetingsController>().StartMeeting();
            ShowInTheOsApp("Price List.pdf");
            // The backup is read through Task.Run; its truthy result shows the open meeting was
            // backed up before the quit.
            Assert.True(Until(() => Task.Run(() => Get<CalraToDbContext>().GetMeetinBackup()).Result != null, 10f));
            // ExitApplication quits without ending the meeting, leaving only the backup for the
            // next run.
            Quits(() => CalraToApp.Instance.ExitApplication());

            SignedIn();
            // The sign-in in the next run uploads the backup, marked by the end of its
            // description. Its presentation is Price List.pdf, content 102.
            Assert.True(Until(() => m_Server.State.Meetings.Any(x => ((string)x["Description"])?.EndsWith("Recovered from backup.") == true), 20f));
            var recovered = m_Server.State.Meetings.Single(x => ((string)x["Description"]).EndsWith("Recovered from backup."));
            Assert.Equal(102, (int)recovered["PresentationMeetings"][0]["IdContentMetadata"]);
            // Once uploaded, the backup is removed.
            Assert.Null(Wait(Get<CalraToDbContext>().GetMeetinBackup()));
        }

        [Fact]
        public void PlannedAndPastMeetingsAreListedSwitchedAndLoadedMore()
        {
            // This account has a single history meeting, so there is no load-more button.
            OnHome("petr@calrato.example", "Petr-2026");
            Assert.Equal(new[] { "Demo at Brno Trade Fair" }, Texts<MeetingView>(H, "m_Title"));
            Assert.False(Active(H + "/m_BtnLoadMoreHistoryMeetings"));

            Click(M + "/m_HistoryMeetingsObject/m_BtnPlannedOnHistoryMeetings", () => Texts<MeetingView>(P, "m_Title").All(x => x != ""));
            Assert.False(Active(H));
            Assert.Equal(new[] { "Service check", "Product presentation", "Contract signing", "Offer review", "Fleet demo" }, Texts<MeetingView>(P, "m_Title"));
            // The first planned page holds 5 meetings. Load more adds the last 2 and then hides
            // the button because no more meetings are left.
            Click(P + "/m_BtnLoadMorePlannedMeetings", () => Texts<MeetingView>(P, "m_Title").Length == 7);
            Assert.Equal(new[] { "Price talks", "Year plan" }, Texts<MeetingView>(P, "m_Title").Skip(5));
            Assert.False(Active(P + "/m_BtnLoadMorePlannedMeetings"));

            Click(M + "/m_PlannedMeetingsObject/m_BtnHistoryOnPlannedMeetings", () => Active(H));
            Assert.False(Active(P));
        }

        [Fact]
        public void LoadingMorePlannedMeetingsKeepsTheFirstPageForAnOfflineStart()
        {
            Start();
            Assert.True(Login("petr@calrato.example", "Petr-2026").SuccesfullyLoggedIn);
            // The planned first page (5 from 0) and second page (5 from 5) are loaded online.
            var first = Wait(Get<IMeetingsController>().GetMeetings(true, 5, 0)).Select(x => x.Title).ToArray();
            Wait(Get<IMeetingsController>().GetMeetings(true, 5, 5));

            Stop();
            // With the server stopped, the next start is offline. The first page read there must
            // still be the original five, so loading the second page did not overwrite the stored
            // first page.
            StopServer();
            Start();
            Assert.True(Login("petr@calrato.example", "Petr-2026").SuccesfullyLoggedIn);
            Assert.Equal(first, Wait(Get<IMeetingsController>().GetMeetings(true, 5, 0)).Select(x => x.Title));
        }

        // A day's planned meetings moved to the next day in the CRM: each is stored once, on its new day.
        [Fact]
        public void PlannedMeetingsMovedToTheNextDayAreStoredOnce()
        {
            Start();
            Assert.True(Login("petr@calrato.example", "Petr-2026").SuccesfullyLoggedIn);
            Wait(Get<IMeetingsController>().GetMeetings(true, 5, 0));
            // The server's CRM activities for account "2" on one day are moved one day later
            // between the two loads.
            foreach (var activity in m_Server.State.Pipedrive["2"].AsArray().Where(x => (string)x["due_date"] == "2030-03-12"))
                activity["due_date"] = "2030-03-13";
            Wait(Get<IMeetingsController>().GetMeetings(true, 5, 0));

            // Each meeting is stored once, with no copy left on the old day; the first two now
            // fall on the new day.
            var stored = Wait(Get<IMeetingsController>().GetDbMeetings(true, 10, 0));
            Assert.Equal(new[] { "Service check", "Product presentation", "Contract signing", "Offer review", "Fleet demo" }, stored.Select(x => x.Title));
            Assert.All(stored.Take(2), x => Assert.Equal(13, x.StartLocal.Day));
        }

        // The user signs out while the CRM's planned meetings are on their way: they are still read.
        [Theory]
        [InlineData("petr@calrato.example", "Petr-2026")]
        [InlineData("sarah@calrato.example", "Sarah-2026")]
        public void PlannedMeetingsArrivingAfterSignOutAreStillRead(string user, string password)
        {
            Start();
            Assert.True(Login(user, password).SuccesfullyLoggedIn);
            // The request is started before sign-out and awaited after it. With either account it
            // still returns the 5 planned meetings.
            var planned = Get<IApiManager>().GetMeetingListAsync(true, Get<IUserManager>().ActiveUser.LoginDataId, 5, 0);
            Get<IUserManager>().LogoutActiveUser(true);
            Assert.Equal(5, Wait(planned)?.Count);
        }

        [Fact]
        public void MeetingDetailShowsItsPresentationsAndAnEditIsPatchedOnTheServer()
        {
            OnHome();
            Assert.Equal(10, Texts<MeetingView>(H, "m_Title").Length);
            // This account has 10 history meetings on the first page and 13 in all.
            Click(H + "/m_BtnLoadMoreHistoryMeetings", () => Texts<MeetingView>(H, "m_Title").Length == 13);
            Assert.Equal("Meeting at Prusa", Texts<MeetingView>(H, "m_Title").Last());
            Assert.False(Active(H + "/m_BtnLoadMoreHistoryMeetings"));

            Click(H + Tile + "#2/m_DetailButton", () => Active(D));
            Assert.Equal("Kick-off with Škoda Auto", Text(D + "/m_MeetingTitle"));
            Assert.Equal(new[] { "Start meeting", "Product Overview.pptx", "End meeting" }, Texts<PresentationMeetingView>(D, "m_EventName"));
            // Only the presentation row has a duration; the start and end rows are blank.
            Assert.Equal(new[] { "", "45 m. 0 s.", "" }, Texts<PresentationMeetingView>(D, "m_EventDuration"));

            // This server object is read again after the save, so the patch has to change it in
            // the server's state.
            var meeting = m_Server.State.Meetings.Single(x => (int)x["Id"] == 501);
            Click(D + "/m_EditMeetingButton", () => Active(D + "/m_EditMeeting"));
            Assert.Equal("Send price list", Text(D + "/m_EditMeeting/m_MeetingNextSteps"));
            UnityPlayerLoop.TypeText(D + "/m_EditMeeting/m_MeetingTitle", "Kick-off at Škoda");
            // The title typed here is closed without saving, so reopening the form shows the
            // original title.
            Click(D + "/m_EditMeeting/m_BtnClose", () => !Active(D + "/m_EditMeeting"));
            Click(D + "/m_EditMeetingButton", () => Active(D + "/m_EditMeeting"));
            Assert.Equal("Kick-off with Škoda Auto", Text(D + "/m_EditMeeting/m_MeetingTitle"));
            UnityPlayerLoop.TypeText(D + "/m_EditMeeting/m_MeetingNextSteps", "Call back in January");
            // Only the next steps change is saved. The server keeps the original title, which
            // shows the discarded edit was not sent.
            Click(D + "/m_EditMeeting/m_BtnSave", () => !Active(D + "/m_EditMeeting"));
            Assert.Equal("Call back in January", (string)meeting["NextSteps"]);
            Assert.Equal("Kick-off with Škoda Auto", (string)meeting["Title"]);

            Click(D + "/m_CloseMeetingDetailButton", () => !Active(D));
        }

        // A meeting started from a planned CRM meeting: the end form starts from its texts, the export is marked done.
        [Fact]
        public void PlannedMeetingIsEndedFromItsTextsAndItsExportMarkedDone()
        {
            OnHome("sarah@calrato.example", "Sarah-2026");
            // This account's first planned meeting is the one the meeting is started from.
            Click(M + "/m_HistoryMeetingsObject/m_BtnPlannedOnHistoryMeetings", () => Text(P + Tile + "/m_Title") == "New product line");
            StartAndEnd(P + Tile + "/m_DetailButton");
            // The end form is filled in from the planned meeting's title.
            Assert.Equal("New product line", Text(E + "/m_InputMeetingName"));
            UnityPlayerLoop.TypeText(E + "/m_InputMeetingResults", "Order placed");
            Click(E + "/m_BtnSaveMeeting", () => Active(M) && !Get<IMeetingsController>().IsSyncing());

            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "New product line");
            Assert.Equal("Order placed", (string)uploaded["Results"]);
            Assert.Equal(102, (int)uploaded["PresentationMeetings"][0]["IdContentMetadata"]);
            // The upload carries the CRM export key, and the server lists that key among its done
            // events.
            Assert.Equal("00U7Q000002abcEUAQ", (string)uploaded["Exports"][0]["CrmKey"]);
            Assert.Contains("Salesforce:00U7Q000002abcEUAQ", m_Server.State.DoneCrmEvents);
            // After the end, the planned list is refreshed without the finished meeting, so
            // "Training" moves to the front.
            Assert.True(Until(() => Texts<MeetingView>(P, "m_Title").FirstOrDefault() == "Training", 20f));
        }

        // An ad hoc meeting: the file opened is recorded, the end form's texts and the chosen shared files are uploaded.
        [Fact]
        public void AdHocMeetingIsUploadedWithTheOpenedFileAndTheChosenFiles()
        {
            OnHome();
            StartAndEnd(H + "/m_BtnNewMeetingOnHistory");

            UnityPlayerLoop.TypeText(E + "/m_InputMeetingName", "Visit at Acme");
            UnityPlayerLoop.TypeText(E + "/m_InputMeetingNextSteps", "Send the offer");
            // The list's second remote file is Price List.pdf, the one toggled below.
            Click(E + "/m_BtnShareFiles", () => Text(Item + "#2/m_TxtFileName") == "Price List.pdf");
            UnityPlayerLoop.Click(Item + "#2/m_TglSelected");
            Click(S + "/m_BtnShareFiles", () => Active(S + "/m_ShareFilesDialog"));
            UnityPlayerLoop.TypeText(S + "/m_ShareFilesDialog/m_InputTo", "john.doe@customer.example");
            Click(S + "/m_ShareFilesDialog/m_BtnSend", () => Active(E));
            Assert.Equal("1 Selected", Text(E + "/m_TxtShareFilesButton"));
            Assert.Equal("Visit at Acme", Text(E + "/m_InputMeetingName"));
            Click(E + "/m_BtnSaveMeeting", () => Text(H + Tile + "/m_Title") == "Visit at Acme");

            var uploaded = m_Server.State.Meetings.Single(x => (string)x["Title"] == "Visit at Acme");
            Assert.Equal("Send the offer", (string)uploaded["NextSteps"]);
            Assert.Equal(102, (int)uploaded["PresentationMeetings"][0]["IdContentMetadata"]);
            // The time spent in the OS app is recorded as at least one second.
            Assert.True((int)uploaded["PresentationMeetings"][0]["DurationInSeconds"] >= 1);
            Assert.Equal("john.doe@customer.example", (string)uploaded["SharedContent"]["To"]);
            Assert.Equal(102, (int)uploaded["SharedContent"]["IdContents"][0]);
        }

        // The shared-files screen: listed, searched by name, chosen and carried back (counted in the share button's wordings), cancelled.
        [Fact]
        public void SharedFilesAreSearchedChosenAndCancelled()
        {
            OnHome();
            StartAndEnd(H + "/m_BtnNewMeetingOnHistory");
            // The share screen lists the server's six remote files with their types.
            Click(E + "/m_BtnShareFiles", () => Texts<RemoteFileView>(S, "m_TxtFileName").Length == 6);
            Assert.Equal(new[] { "Presentation", "PDF", "Document", "PDF", "Video", "Document" }, Texts<RemoteFileView>(S, "m_TxtFileType"));

            Click(S + "/m_BtnSearch", () => Active(S + "/m_SearchView"));
            UnityPlayerLoop.TypeText(S + "/m_SearchView/m_InputSearchField", "kampane");
            // The search text has no accents or capitals but still finds "Ukázka Kampaně.mp4".
            Assert.True(Until(() => Texts<RemoteFileView>(S, "m_TxtFileName").SequenceEqual(new[] { "Ukázka Kampaně.mp4" }), 10f));
            UnityPlayerLoop.Click(Item + "#5/m_TglSelected");
            // The file chosen in the search (content 105) stays chosen after the search is closed.
            // Together with the second item, that makes 2 of 6.
            Click(S + "/m_SearchView/m_BtnCloseSearch", () => Texts<RemoteFileView>(S, "m_TxtFileName").Length == 6 && !Active(S + "/m_SearchView"));
            UnityPlayerLoop.Click(Item + "#2/m_TglSelected");
            Assert.Equal("2/6", Text(S + "/m_TxtSelectedFiles"));
            Click(S + "/m_BtnShareFiles", () => Active(S + "/m_ShareFilesDialog"));
            Click(S + "/m_ShareFilesDialog/m_BtnSend", () => Active(E));
            // The share button's wording follows the choice: "1 Selected" for one file, "2 files"
            // for two, "6 to send" once all are selected.
            Assert.Equal("2 files", Text(E + "/m_TxtShareFilesButton"));
            Assert.Equal(new[] { 102, 105 }, Get<IRemoteFilesController>().GetShareFilesConnector().GetSharedContent().IdContents);

            Click(E + "/m_BtnShareFiles", () => Text(S + "/m_TxtSelectedFiles") == "2/6");
            UnityPlayerLoop.Click(S + "/m_TglSelectAll");
            Click(S + "/m_BtnShareFiles", () => Active(S + "/m_ShareFilesDialog"));
            Click(S + "/m_ShareFilesDialog/m_BtnSend", () => Active(E));
            Assert.Equal("6 to send", Text(E + "/m_TxtShareFilesButton"));

            Click(E + "/m_BtnShareFiles", () => Text(S + "/m_TxtSelectedFiles") == "6/6");
            // With all six chosen, select-all clears the choice, and cancelling then returns the
            // button to "Share files".
            UnityPlayerLoop.Click(S + "/m_TglSelectAll");
            Assert.True(Active(S + "/m_BtnCancelSending"));
            Click(S + "/m_BtnCancelSending", () => Active(E));
            Assert.Equal("Share files", Text(E + "/m_TxtShareFilesButton"));
        }

        // The bug-report window of the settings screen: the logs zipped and sent with the description, the answer in the message box.
        [Fact]
        public void BugReportIsSentFromItsWindowAndAServerErrorIsText()
        {
            OnHome();
            const string Window = "SettingsView/m_BugReportDialog", Message = "SettingsView/m_MessageBox";
            Click("UserMenuView/m_BtnSettings", () => Active("SettingsView"));
            Click("SettingsView/m_BtnBugReport", () => Active(Window));
            // The error is logged while the window is open, so the zipped logs sent as the
            // attachment are not empty.
            Debug.LogError("Sync stopped at 40 %");
            UnityPlayerLoop.TypeText(Window + "/m_InputDescription", "Sync stops halfway");
            Click(Window + "/m_BtnSendBugReport", () => Active(Message));
            Assert.Equal("The report was sent. Thank you.", Text(Message + "/m_TxtMessage"));
            Assert.False(Active(Window));
            var report = m_Server.State.BugReports.Values.Single(x => (string)x["Description"] == "Sync stops halfway");
            // IdAccount 1 is the signed-in default account.
            Assert.Equal(1, (int)report["IdAccount"]);
            Assert.True((long)report["AttachmentSize"] > 0);

            Click(Message + "/m_BtnOk", () => !Active(Message));
            Click("SettingsView/m_BtnBugReport", () => Active(Window));
            // A sent report clears the description. The second send, with an empty description,
            // gets the failure message.
            Assert.Equal("", Text(Window + "/m_InputDescription"));
            Click(Window + "/m_BtnSendBugReport", () => Active(Message));
            Assert.Equal("The report could not be sent.", Text(Message + "/m_TxtMessage"));
        }
    }
}
