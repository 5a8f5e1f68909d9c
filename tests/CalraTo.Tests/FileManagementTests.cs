using System.IO;
using System.IO.Compression;
using System.Linq;
using CalraTo.FileManagement;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraToServer;
using Xunit;

namespace CalraTo.Tests
{
    // The company store synced after sign-in in the app as the player starts it, against the server stand-in.
    [Collection("PlayerLoop")]
    public class FileManagementTests : LocalDataServices
    {
        public FileManagementTests() : base(true) { }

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

            Stop();
            StopServer();
            SignedIn(true);
            var files = Get<ICalraToFileManager>();
            Assert.True(Until(() => files.RootFolder != null && !files.IsSyncing(), 20f));
            Assert.Equal("CalraTo Demo s.r.o.(Marketing(Kampaně(Ukázka Kampaně.mp4),Brožura Léto.docx,Katalog Produktů.PDF),Sales(Animation Tour.pptx,Product Overview.pptx,Viewer Tour.pptx,Visitor Survey.pptx),Ceník ZÁKAZNÍCI.xlsx,Coffee Machine.ar,Price List.pdf)", Tree(files.RootFolder));
            Assert.Equal(FileStates.COMPLETED, StoreFile("Product Overview.pptx").Model.FileState.Value);
        }
    }
}
