/*
 * Tests of the files screen, each driving the player through UnityPlayerLoop after OnFilesScreen
 * or a sign-in from LocalDataServices and then polling with Until. Helpers read the screen by
 * object path: which children are active, a tile's state text and progress fill, and whether a
 * temporary download file is still open. The screen tests cover folder styling, the grid and row
 * layouts, download states on tiles and on the sync line, pausing and on-demand downloads, sync
 * timer rounds, a server outage, search, and opening files or another app. The last two tests
 * build controllers directly to check how a folder sums its children and how the search filter
 * applies its settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.FileManagement;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.MeetingsManagement;
using CalraTo.SearchEngine.Models;
using CalraTo.SearchEngine.SearchFilters;
using CalraTo.SyncManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // The files screen as the player shows it (scene FilesScreen, the README's start), signed in against the server stand-in.
    [Collection("PlayerLoop")]
    public class FilesScreenTests : LocalDataServices
    {
        /// <summary>
        /// Each path ends in / so a child name can be appended directly; Shown and Find trim the
        /// slash when the holder itself is meant.
        /// </summary>
        const string Row = "CurrentFolderView/m_FilesRowContent/", Sync = "StatusBarView/m_SyncInfoObject/", Search = "StatusBarView/m_SearchView/";

        public FilesScreenTests() : base(true) { }

        static Image Image(string path) => Find(path).GetComponent<Image>();
        /// <summary>
        /// Names of the holder's direct children whose own activeSelf is true, in sibling order;
        /// hidden children are left out, so the assertions see only what is displayed.
        /// </summary>
        static string[] Shown(string holder) => Find(holder.TrimEnd('/')).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
        // A tile's download state as shown: the state text while its status is up, else "".
        static string State(string tile) => Find(tile + "/m_DownloadStatusObject").activeSelf ? Text(tile + "/m_TxtDownloadState") : "";
        static float Progress(string tile) => Image(tile + "/m_ImgDownloadProgress").fillAmount;
        // The app holds a download's temporary file open (the process's open files).
        static bool HoldsATempFile() => Directory.GetFiles("/proc/self/fd").Any(x => new FileInfo(x).LinkTarget?.StartsWith(Get<IPathManager>().TempPath) == true);

        // Clicks a tile's run button once the tile has started (it joins its buttons in Start).
        static void Run(string tile, string button = "/m_BtnRunPresentation")
        {
            Assert.True(Until(() => Find(tile) != null));
            // One extra frame lets the tile's Start run before the click; Click's result must be
            // true, so the press must have reached the button.
            UnityPlayerLoop.RunFrames(1);
            Assert.True(UnityPlayerLoop.Click(tile + button));
        }

        [Fact]
        public void FoldersOpenWithTheirStyleAndTheLayoutSwitches()
        {
            OnFilesScreen();
            // At the root the two folders come before the three files.
            Assert.Equal(new[] { "Marketing", "Sales", "Ceník ZÁKAZNÍCI.xlsx", "Coffee Machine.ar", "Price List.pdf" }, Shown(Grid));
            // The background sprite's width tells which folder style has loaded: 16 at the root,
            // 32 inside Marketing.
            Assert.True(Until(() => Image("CurrentFolderView/m_CustomizedBackground").sprite?.texture.width == 16));

            UnityPlayerLoop.Click(Grid + "Marketing/m_BtnRunPresentation");
            Assert.True(Until(() => Find(Grid + "Katalog Produktů.PDF") != null));
            // Inside a folder the first tile is the clone of the up-to-parent prefab, ahead of the
            // folder's own children.
            Assert.Equal(new[] { "m_UpToParentGridPrefab(Clone)", "Kampaně", "Brožura Léto.docx", "Katalog Produktů.PDF" }, Shown(Grid));
            Assert.True(Until(() => Image("CurrentFolderView/m_CustomizedBackground").sprite?.texture.width == 32));
            Assert.Equal((Color)new Color32(0x0B, 0x1D, 0x33, 255), Image("StatusBarView").color);
            Assert.Equal((Color)new Color32(0xFF, 0xD1, 0x66, 255), Image("StatusBarView/m_BtnSearch").color);
            // The tiles stand out from the dark background.
            Assert.True(Until(() => Image(Grid + "Brožura Léto.docx/m_ImgBackground").color.r == 1f));

            UnityPlayerLoop.Click("StatusBarView/m_BtnToggleLayout");
            // After the switch the row holder fills, the grid holder shows nothing and the grid
            // object itself goes inactive.
            Assert.True(Until(() => Shown(Row).Length == 4));
            Assert.Equal(new[] { "m_UpToParentRowPrefab(Clone)", "Kampaně", "Brožura Léto.docx", "Katalog Produktů.PDF" }, Shown(Row));
            Assert.Empty(Shown(Grid));
            Assert.False(Find("CurrentFolderView/m_GridLayoutObject").activeSelf);

            UnityPlayerLoop.Click(Row + "m_UpToParentRowPrefab(Clone)");
            Assert.True(Until(() => Find(Row + "Price List.pdf") != null));
            Assert.Equal(new[] { "Marketing", "Sales", "Ceník ZÁKAZNÍCI.xlsx", "Coffee Machine.ar", "Price List.pdf" }, Shown(Row));
            // Back at the root, the status bar returns to translucent black and the background to
            // the root's 16-wide sprite.
            Assert.Equal(new Color(0, 0, 0, 0.2f), Image("StatusBarView").color);
            Assert.Equal(16, Image("CurrentFolderView/m_CustomizedBackground").sprite.texture.width);
        }

        [Fact]
        public void TilesAndTheSyncLineFollowTheDownloads()
        {
            // A low rate keeps the video queued and then part-downloaded long enough to see each
            // state.
            m_Server.State.DownloadRate = 200_000;
            OnFilesScreen();
            Run(Grid + "Marketing");
            Run(Grid + "Kampaně");
            const string video = Grid + "Ukázka Kampaně.mp4";
            Assert.True(Until(() => Find(video) != null && State(video) == Local("txt_meeting_queue")));
            // A queued file's run button is not interactable.
            Assert.False(Find(video + "/m_BtnRunPresentation").GetComponent<Button>().interactable);

            Assert.True(Until(() => State(video) == Local("txt_meeting_downloading") && Progress(video) > 0f && Progress(video) < 1f));
            // While downloading, the sync line shows the downloading text followed by a bracketed
            // part.
            Assert.StartsWith(Local("txt_sync_downloading") + " (", Text(Sync + "m_TxtState"));

            // The folder sums its child's download.
            UnityPlayerLoop.Click(Grid + "m_UpToParentGridPrefab(Clone)");
            // The folder tile shows downloading with progress above zero while only its child is
            // downloading.
            Assert.True(Until(() => Find(Grid + "Kampaně") != null && State(Grid + "Kampaně") == Local("txt_meeting_downloading") && Progress(Grid + "Kampaně") > 0f));
            // Once everything is in, the folder tile's status object is hidden, so State gives ""
            // for it.
            Assert.True(Until(() => AllDownloaded() && State(Grid + "Kampaně") == "" && Text(Sync + "m_TxtState") == Local("txt_sync_completed")));
        }

        [Fact]
        public void DownloadsPauseAndResumeAndATileDownloadsPausesOrWaitsOnDemand()
        {
            // A lower rate still, so the P key lands while a download is running.
            m_Server.State.DownloadRate = 100_000;
            OnFilesScreen();
            Assert.True(Until(() => Text(Sync + "m_TxtState").StartsWith(Local("txt_sync_downloading"))));
            // P toggles the pause: this press pauses, and later presses resume.
            UnityPlayerLoop.Key(KeyCode.P);
            Assert.True(Until(() => Text(Sync + "m_TxtState") == Local("txt_sync_paused")));
            // The download the pause stopped leaves its temporary file closed.
            Assert.True(Until(() => !HoldsATempFile()));
            Run(Grid + "Marketing");
            const string catalog = Grid + "Katalog Produktů.PDF", video = Grid + "Ukázka Kampaně.mp4";
            Assert.True(Until(() => Find(catalog) != null && State(catalog) == Local("txt_meeting_paused")));

            // Downloaded now, while the rest stays paused.
            Run(catalog, "/m_BtnDownload");
            // Downloading one file while paused completes it, and the sync line stays paused
            // afterwards.
            Assert.True(Until(() => State(catalog) == "" && StoreFile("Katalog Produktů.PDF").Model.FileState.Value == FileStates.COMPLETED));
            Assert.True(Until(() => Text(Sync + "m_TxtState") == Local("txt_sync_paused")));

            Run(Grid + "Kampaně");
            Assert.True(Until(() => Find(video) != null && State(video) == Local("txt_meeting_paused")));
            // The on-demand state is shown at once, so no wait is needed before the assertion.
            Run(video, "/m_BtnOnDemand");
            Assert.Equal(Local("txt_meeting_demand"), State(video));

            // Resumed: the rest is downloaded, the file on demand waits for its button.
            UnityPlayerLoop.Key(KeyCode.P);
            Assert.True(Until(() => AllDownloaded() && Text(Sync + "m_TxtState") == Local("txt_sync_completed")));
            Assert.Equal(Local("txt_meeting_demand"), State(video));
            // A higher rate for the video's own download; the pause below must still catch it
            // before it completes.
            m_Server.State.DownloadRate = 300_000;
            Run(video, "/m_BtnDownload");
            Assert.True(Until(() => State(video) == Local("txt_meeting_downloading")));
            // Pausing a single tile puts the whole sync line in paused, and the next P resumes
            // both.
            Run(video, "/m_BtnPause");
            Assert.True(Until(() => State(video) == Local("txt_meeting_paused") && Text(Sync + "m_TxtState") == Local("txt_sync_paused")));
            UnityPlayerLoop.Key(KeyCode.P);
            Assert.True(Until(() => State(video) == "" && StoreFile("Ukázka Kampaně.mp4").Model.FileState.Value == FileStates.COMPLETED));
        }

        // The sync timer's rounds, each begun and ended on the sync line's event; a round of a second in place of ten minutes.
        static void CountRounds(Action<Func<int>, Func<int>> run)
        {
            // Counters live in the closure; run reads them only through the two funcs, so it
            // always sees the current counts.
            int begun = 0, ended = 0;
            // The bool splits the count: true begins a round, false ends it.
            EventHandler<bool> count = (sender, syncing) => { if (syncing) begun++; else ended++; };
            SyncManager.OnSyncChanged += count;
            // The finally unhooks the handler even when an assertion inside run throws, so the
            // static event does not keep counting into later tests.
            try { run(() => begun, () => ended); }
            finally { SyncManager.OnSyncChanged -= count; }
        }

        [Fact]
        public void SyncTimerRestartedOrStoppedWhileWaitingRunsNoRoundOfTheOldTimer()
        {
            OnFilesScreen();
            WaitForDownloads();
            var sync = Get<ISyncManager>();
            // A 1000 interval; each SyncData below starts a round while the timer is running.
            sync.StartSyncTimer(1000);
            CountRounds((begun, ended) =>
            {
                for (int round = 1; round <= 2; round++)
                {
                    Assert.True(Until(() => !sync.IsSyncing()));
                    // Each round must be both begun and ended before the next; begun() >= round
                    // allows rounds the timer adds on its own.
                    sync.SyncData();
                    Assert.True(Until(() => begun() >= round && ended() == begun()));
                }
                sync.StopSyncTimer();
                int rounds = begun();
                // After StopSyncTimer no round may begin within 5 seconds, five intervals, so
                // Until must time out and return false.
                Assert.False(Until(() => begun() > rounds, 5f));
            });
        }

        [Fact]
        public void SyncRoundThatFailsEndsAndTheTimerGoesOn()
        {
            Start("LoginView");
            SignIn();
            Opened("UserMenuView");
            WaitForDownloads();
            UnityPlayerLoop.Click("UserMenuView/m_BtnUser");
            UnityPlayerLoop.Click("UserMenuView/m_BtnLogout");
            Opened("LoginView");
            // Signed out, the timer's round has no user to sync for.
            var sync = Get<ISyncManager>();
            sync.StartSyncTimer(1000);
            // The wait lets a round already running finish before counting starts.
            Assert.True(Until(() => !sync.IsSyncing()));
            CountRounds((begun, ended) =>
            {
                sync.SyncData();
                // The failing round must still end, and the timer must begin another: at least one
                // end and two beginnings within 10 seconds.
                Assert.True(Until(() => ended() >= 1 && begun() >= 2, 10f));
            });
        }

        [Fact]
        public void SyncRunsOnDemandAndTheSyncLineShowsTheServerOffline()
        {
            OnFilesScreen();
            Assert.True(Until(() => AllDownloaded() && Text(Sync + "m_TxtState") == Local("txt_sync_completed")));
            // Path of the file's folder on the device, deleted before each of the two syncs.
            var price = StoreFile("Price List.pdf").FileModel.Path;

            // A sync on demand (the S key, the sync button) brings back a file lost on the device.
            foreach (var sync in new Action[] { () => UnityPlayerLoop.Key(KeyCode.S), () => UnityPlayerLoop.Click(Sync + "m_BtnSync") })
            {
                // Recursive delete removes the folder with everything in it; the sync must bring
                // it all back.
                Directory.Delete(price, true);
                sync();
                Assert.True(Until(() => Directory.Exists(price) && AllDownloaded() && Text(Sync + "m_TxtState") == Local("txt_sync_completed")));
            }

            // With the server stopped the sync line shows the error; once the server is back, the
            // same button completes a sync.
            StopServer();
            UnityPlayerLoop.Click(Sync + "m_BtnSync");
            Assert.True(Until(() => Text(Sync + "m_TxtState") == Local("txt_sync_error")));
            StartServer();
            UnityPlayerLoop.Click(Sync + "m_BtnSync");
            Assert.True(Until(() => Text(Sync + "m_TxtState") == Local("txt_sync_completed")));
        }

        [Fact]
        public void AFolderASyncBringsJoinsItsParentAndItsTile()
        {
            // Kampaně is taken out of Marketing's Items on the server before start, so the first
            // sync runs without it.
            var marketing = m_Server.State.StoreItem(x => (string)x["Path"] == "Marketing")["Items"].AsArray();
            var campaigns = m_Server.State.StoreItem(x => (string)x["Path"] == "Marketing/Kampaně");
            marketing.Remove(campaigns);
            OnFilesScreen();
            Assert.True(Until(() => AllDownloaded() && Text(Sync + "m_TxtState") == Local("txt_sync_completed")));

            // The folder is back on the server: the next sync brings it into Marketing, whose tile follows its download.
            m_Server.State.DownloadRate = 200_000;
            marketing.Add(campaigns);
            // StoreModified moves to now along with the change, so the server reports a store
            // newer than the one the app synced.
            m_Server.State.StoreModified = DateTime.UtcNow;
            UnityPlayerLoop.Click(Sync + "m_BtnSync");
            // The Marketing tile reflects its new child's download while the video is still coming
            // in.
            Assert.True(Until(() => State(Grid + "Marketing") == Local("txt_meeting_downloading") && Progress(Grid + "Marketing") < 1f));
            var folder = (CalraToFolderController)Get<ICalraToFileManager>().RootFolder.FolderModel.Children.Single(x => x.Model.Name == "Marketing");
            // The new child's Parent must be the same controller object as Marketing, not a copy
            // of it.
            Assert.Same(folder, folder.FolderModel.Children.Single(x => x.Model.Name == "Kampaně").Model.Parent);
            // Progress reaches exactly 1 only when all of Marketing's content is in.
            Assert.True(Until(() => AllDownloaded() && State(Grid + "Marketing") == "" && Progress(Grid + "Marketing") == 1f));
        }

        [Fact]
        public void TheUpTileLetsGoOfTheFolderItLeaves()
        {
            OnFilesScreen();
            Run(Grid + "Marketing");
            Assert.True(Until(() => Find(Grid + "m_UpToParentGridPrefab(Clone)") != null));
            // The overload with a condition clicks and waits until the root's files are shown
            // again.
            Click(Grid + "m_UpToParentGridPrefab(Clone)", () => Find(Grid + "Price List.pdf") != null);
            var image = Get<ICalraToFileManager>().RootFolder.FolderModel.Background.Image;
            // Reflection reads the root background image's private m_OnValueChanged delegate; no
            // handler may still belong to an UpToParentView after leaving Marketing.
            var handlers = (Delegate)image.GetType().GetField("m_OnValueChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(image);
            Assert.DoesNotContain(handlers.GetInvocationList(), x => x.Target is CalraTo.FileManagement.CalraToFiles.Views.UpToParentView);
        }

        [Fact]
        public void SearchShowsTheFilesFoundAndClearingOrClosingReturnsToTheFolder()
        {
            OnFilesScreen();
            string[] root = Shown(Grid);
            UnityPlayerLoop.Click("StatusBarView/m_BtnSearch");
            Assert.True(Find(Search.TrimEnd('/')).activeSelf);
            Assert.False(Find("StatusBarView/m_BtnSearch").activeSelf);

            UnityPlayerLoop.TypeText(Search + "m_InputSearchField", "cenik");
            Assert.True(Until(() => Shown(Grid).SequenceEqual(new[] { "Ceník ZÁKAZNÍCI.xlsx" })));
            UnityPlayerLoop.TypeText(Search + "m_InputSearchField", "KAMPAN");
            Assert.True(Until(() => Shown(Grid).SequenceEqual(new[] { "Ukázka Kampaně.mp4" })));
            UnityPlayerLoop.Click(Search + "m_BtnClearSearch");
            Assert.True(Until(() => Shown(Grid).SequenceEqual(root)));
            Assert.Equal("", Find(Search + "m_InputSearchField").GetComponent<InputField>().text);

            UnityPlayerLoop.TypeText(Search + "m_InputSearchField", "léto");
            Assert.True(Until(() => Shown(Grid).SequenceEqual(new[] { "Brožura Léto.docx" })));
            UnityPlayerLoop.Click(Search + "m_BtnCloseSearch");
            Assert.True(Until(() => Shown(Grid).SequenceEqual(root)));
            Assert.False(Find(Search.TrimEnd('/')).activeSelf);
            Assert.True(Find("StatusBarView/m_BtnSearch").activeSelf);
        }

        [Fact]
        public void AFileOpensInTheOsAppAndTheEndButtonEndsTheMeeting()
        {
            // OsOpener gives a file that records what the OS was asked to open; its trimmed text
            // is compared with the file's path below.
            string opened = OsOpener();
            OnFilesScreen();
            Assert.True(Until(() => AllDownloaded()));
            // Nothing shown yet: the meeting is left for the home screen.
            UnityPlayerLoop.Click("StatusBarView/m_BtnEndMeeting");
            // UserMenuView showing means the home screen was reached.
            Assert.True(Until(() => Find("UserMenuView") != null));

            Get<IMeetingsController>().StartMeeting();
            Run(Grid + "Ceník ZÁKAZNÍCI.xlsx");
            string path = StoreFile("Ceník ZÁKAZNÍCI.xlsx").GetPathToActualFile();
            Assert.True(Until(() => File.Exists(opened) && File.ReadAllText(opened).Trim() == path));
            Assert.True(File.Exists(path));
            // Back from the OS app, the time the file was shown is part of the meeting.
            UnityPlayerLoop.Pause(true);
            UnityPlayerLoop.Pause(false);
            Assert.True(Get<IMeetingsController>().IsPresentationMeetingCreated());
            UnityPlayerLoop.Click("StatusBarView/m_BtnEndMeeting");
            // With a presentation already in the meeting, the end button opens the dialog rather
            // than leaving the screen.
            Assert.True(Find("CurrentFolderView/m_EndMeetingDialog").activeSelf);
        }

        [Fact]
        public void AnotherAppOpensFromItsPathOnThisPlatform()
        {
            string app = Path.Combine(Application.persistentDataPath, "app.sh");
            // The script touches "<its own path>.ran" when run; it is made executable, and --set
            // points OpenAnotherApp's m_WindowsAppPath at it, so the .ran file shows the click
            // launched it.
            File.WriteAllText(app, "#!/bin/sh\ntouch \"$0.ran\"\n");
            File.SetUnixFileMode(app, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            OnFilesScreen("--set", "OpenAnotherApp.m_WindowsAppPath=" + app);
            UnityPlayerLoop.Click("OpenAnotherApp");
            Assert.True(Until(() => File.Exists(app + ".ran"), 10f));
        }

        /// <summary>
        /// Builds a file controller with a null argument and one conversion of the given size;
        /// DownloadedSize and the state are set before any folder reads them.
        /// </summary>
        static CalraToFileController NewFile(string name, FileStates state, long size = 0, long downloaded = 0)
        {
            var file = new CalraToFileController(null) { Model = new CalraToFileModel { Name = name, FileType = FileTypes.File, Conversions = new List<CalraTo.FileManagement.CalraToFiles.Dto.ConversionInfoDto> { new CalraTo.FileManagement.CalraToFiles.Dto.ConversionInfoDto { Size = size } } } };
            file.Model.DownloadedSize = downloaded;
            file.SetFileState(state);
            return file;
        }

        static CalraToFolderController NewFolder(string name, params BaseFileController[] children)
        {
            var folder = new CalraToFolderController(null) { Model = new CalraToFolderModel { Name = name, FileType = FileTypes.Folder, Children = children.ToList() } };
            // Initialize makes the folder take its state and progress from its Children, so the
            // children must be in place before it is called.
            folder.Initialize();
            return folder;
        }

        [Fact]
        public void FolderStateAndProgressSumItsChildren()
        {
            // The asserts fix the order: DOWNLOADING over PAUSED over IN_QUEUE; ON_DEMAND only
            // when every child is on demand, a mix with COMPLETED reads COMPLETED, and an empty
            // folder reads COMPLETED.
            FileStates Of(params FileStates[] states) => NewFolder("F", states.Select(x => (BaseFileController)NewFile("f", x)).ToArray()).Model.FileState.Value;
            Assert.Equal(FileStates.DOWNLOADING, Of(FileStates.COMPLETED, FileStates.PAUSED, FileStates.DOWNLOADING));
            Assert.Equal(FileStates.PAUSED, Of(FileStates.IN_QUEUE, FileStates.PAUSED));
            Assert.Equal(FileStates.IN_QUEUE, Of(FileStates.ON_DEMAND, FileStates.IN_QUEUE, FileStates.COMPLETED));
            Assert.Equal(FileStates.ON_DEMAND, Of(FileStates.ON_DEMAND, FileStates.ON_DEMAND));
            Assert.Equal(FileStates.COMPLETED, Of(FileStates.ON_DEMAND, FileStates.COMPLETED));
            Assert.Equal(FileStates.COMPLETED, Of());

            var file = NewFile("b", FileStates.DOWNLOADING, 300);
            var folder = NewFolder("F", NewFile("a", FileStates.COMPLETED, 100, 100), NewFolder("G", file));
            // Progress is weighted by size: b has 150 of 300, so 0.5; F holds a (100 of 100) and G
            // with b, so (100 + 150) / (100 + 300) = 0.625.
            file.PresentationDownloadProgressChanged(150);
            Assert.Equal(0.5f, file.Model.DownloadProgress.Value);
            Assert.Equal(0.625f, folder.Model.DownloadProgress.Value);
        }

        [Fact]
        public void SearchFilterFollowsItsSettings()
        {
            var files = new List<BaseFileController> { NewFile("Ceník ZÁKAZNÍCI.xlsx", FileStates.COMPLETED), NewFile("cenik.pdf", FileStates.COMPLETED), NewFolder("Ceníky") };
            // Runs the filter on a pool thread and blocks on Result, returning the names found in
            // list order.
            string[] Find(string text, bool diacritics = false, bool caseSensitive = false, bool folders = false) =>
                Task.Run(() => new CalraToFileSearchFilter(files, new SearchEngineSettings { UseDiacritism = diacritics, CaseSensitive = caseSensitive, IncludeFoldersInResult = folders }).Apply(text))
                    .Result.Cast<BaseFileController>().Select(x => x.Model.Name).ToArray();
            // With diacritics and case ignored, CENÍK matches both files; folders appear only with
            // IncludeFoldersInResult, diacritics keep cenik from matching Ceník, and case
            // sensitivity leaves CENIK with no match.
            Assert.Equal(new[] { "Ceník ZÁKAZNÍCI.xlsx", "cenik.pdf" }, Find("CENÍK"));
            Assert.Equal(new[] { "Ceník ZÁKAZNÍCI.xlsx", "cenik.pdf", "Ceníky" }, Find("cenik", folders: true));
            Assert.Equal(new[] { "Ceník ZÁKAZNÍCI.xlsx" }, Find("Ceník", diacritics: true, caseSensitive: true));
            Assert.Equal(new[] { "cenik.pdf" }, Find("cenik", diacritics: true));
            Assert.Empty(Find("CENIK", caseSensitive: true));
        }
    }
}
