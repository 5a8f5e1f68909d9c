/*
 * Tests of the company store after sign-in, run in the PlayerLoop collection through
 * LocalDataServices, which supplies SignedIn, Get, Until, WaitForDownloads and the server controls
 * used here. Tree flattens the folder tree into one string, so a single assertion checks every
 * name and its nesting. Downloaded content is compared entry by entry with the .aiv archives in
 * the server's data folder. Other tests stop the server to check the copy kept offline, pause and
 * resume the downloads twice in a row, and sign out and in again three times.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using CalraTo.Api;
using CalraTo.DownloadManagement;
using CalraTo.DownloadManagement.Models;
using CalraTo.FileManagement;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.UserManagement;
using CalraToServer;
using Xunit;

namespace CalraTo.Tests
{
    // The company store synced after sign-in in the app as the player starts it, against the server stand-in.
    [Collection("PlayerLoop")]
    public class FileManagementTests : LocalDataServices
    {
        public FileManagementTests() : base(true) { }

        /// <summary>
        /// Recursive: a folder becomes Name(child,child,...) in Children order and a file just its
        /// name; for example folder A holding file b and an empty folder C gives A(b,C()).
        /// </summary>
        static string Tree(BaseFileController item) => item is CalraToFolderController folder
            ? item.Model.Name + "(" + string.Join(",", folder.FolderModel.Children.Select(Tree)) + ")" : item.Model.Name;

        [Fact]
        public void StoreIsSyncedAfterSignInAndItsFilesDownloaded()
        {
            SignedIn(true);
            var files = Get<ICalraToFileManager>();
            WaitForDownloads();

            Assert.Equal("CalraTo Demo s.r.o.(Marketing(Kampaně(Ukázka Kampaně.mp4),Brožura Léto.docx,Katalog Produktů.PDF),Sales(Animation Tour.pptx,Product Overview.pptx,Viewer Tour.pptx,Visitor Survey.pptx),Ceník ZÁKAZNÍCI.xlsx,Coffee Machine.ar,Price List.pdf)", Tree(files.RootFolder));
            Assert.Same(files.RootFolder, Get<ICurrentFolderController>().CurrentFolder.Value);
            var pdf = StoreFile("Price List.pdf");
            // The conversion is unpacked under the file's Path into a folder named 1_0, the same
            // name as the server's 1_0.aiv archive for this file (id 102).
            string downloaded = Path.Combine(pdf.FileModel.Path, "1_0", "Presentation.json");
            using (var archive = ZipFile.OpenRead(Path.Combine(ServerHost.DefaultDataFolder, "files", "102", "1_0.aiv")))
            using (var entry = new StreamReader(archive.GetEntry("Presentation.json").Open()))
                Assert.Equal(entry.ReadToEnd(), File.ReadAllText(downloaded));
            Assert.StartsWith(Get<IPathManager>().GetOfflineUserStoragesPath(1), downloaded);
            Assert.True(File.Exists(pdf.Model.Thumbnail.Path));
            Assert.Equal("3", File.ReadAllText(Path.Combine(Get<IPathManager>().AssetBundlesPath, "engine.version")));
        }

        [Fact]
        public void StoreKeptOfflineIsShownWhenTheServerCannotBeReached()
        {
            SignedIn(true);
            WaitForDownloads();

            // The app is stopped before the server, so the second SignedIn starts it anew and can
            // only show what was kept on the device.
            Stop();
            StopServer();
            SignedIn(true);
            var files = Get<ICalraToFileManager>();
            Assert.True(Until(() => files.RootFolder != null && !files.IsSyncing(), 20f));
            Assert.Equal("CalraTo Demo s.r.o.(Marketing(Kampaně(Ukázka Kampaně.mp4),Brožura Léto.docx,Katalog Produktů.PDF),Sales(Animation Tour.pptx,Product Overview.pptx,Viewer Tour.pptx,Visitor Survey.pptx),Ceník ZÁKAZNÍCI.xlsx,Coffee Machine.ar,Price List.pdf)", Tree(files.RootFolder));
            Assert.Equal(FileStates.COMPLETED, StoreFile("Product Overview.pptx").Model.FileState.Value);
        }

        [Fact]
        public void DownloadsPausedAndResumedAtOnceEndWithEveryFileInPlace()
        {
            // A low rate keeps the queue busy long enough for the checks and the two pauses below
            // to land mid-download.
            m_Server.State.DownloadRate = 200_000;
            SignedIn();
            var files = Get<ICalraToFileManager>();
            var downloads = Get<IDownloadManager>();
            Assert.True(Until(() => files.RootFolder != null && StoreFile("Ukázka Kampaně.mp4").Model.FileState.Value == FileStates.IN_QUEUE
                && downloads.DownloadManagerState.Value == DownloadManagerState.DOWNLOADING_FILE));
            // A file still in the queue is among the downloads.
            Assert.True(downloads.IsDownloadingFile(Get<IApiManager>().GetFileUrl(105, 1, 0)));

            // Resumed before the stopped request has ended: the file starts again, the rest follows one by one.
            files.PauseDownload();
            files.PauseDownload();
            WaitForDownloads();
            // For every file under the root, each archive entry except directories (empty Name)
            // must equal the file at Path/aivName/entry path.
            foreach (CalraToFileController file in files.GetAllFilesUnderFolder(files.RootFolder))
                using (var archive = ZipFile.OpenRead(Path.Combine(ServerHost.DefaultDataFolder, "files", file.FileModel.Id.ToString(), file.GetAivName() + ".aiv")))
                    foreach (var entry in archive.Entries.Where(x => x.Name != ""))
                        using (var content = new StreamReader(entry.Open()))
                            Assert.Equal(content.ReadToEnd(), File.ReadAllText(Path.Combine(file.FileModel.Path, file.GetAivName(), entry.FullName)));
        }

        [Fact]
        public void StoreIsLoadedAtEverySignIn()
        {
            SignedIn();
            for (int signIn = 1; signIn <= 3; signIn++)
            {
                // The message names the sign-in round that failed.
                Assert.True(Until(() => Get<ICalraToFileManager>().RootFolder != null && !Get<ICalraToFileManager>().IsSyncing()), "sign-in " + signIn);
                // Signing out must clear RootFolder before the next login, so each round shows the
                // store was loaded afresh rather than kept.
                Get<IUserManager>().LogoutActiveUser();
                Assert.True(Until(() => Get<ICalraToFileManager>().RootFolder == null));
                Assert.True(Login().SuccesfullyLoggedIn);
            }
        }

        [Fact]
        public void AssetBundlesKeptOfflineOutlastAnOfflineSync()
        {
            SignedIn(true);
            WaitForDownloads();
            Stop();
            StopServer();
            // A sync offline gets no answer from the server; the next start still knows the presentation's 3D assets.
            OnFilesScreen();
            // The error text on the status bar shows that the offline sync has run and ended.
            Assert.True(Until(() => Text("StatusBarView/m_SyncInfoObject/m_TxtState") == Local("txt_sync_error")));
            Stop();
            SignedIn(true);
            Assert.True(Until(() => Get<ICalraToFileManager>().RootFolder != null));
            // Has3DAsset must still be known after the failed sync and a fresh start.
            Assert.True(StoreFile("Viewer Tour.pptx").FileModel.Has3DAsset);
        }
    }
}
