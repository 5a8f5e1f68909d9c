using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.App;
using CalraTo.DownloadManagement;
using CalraTo.FileManagement;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.LocalizationManagement;
using CalraTo.UserManagement;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // The company store synced after sign-in in the app as the player starts it, against the server stand-in.
    [Collection("PlayerLoop")]
    public class FileManagementTests : IDisposable
    {
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-files-" + Guid.NewGuid().ToString("N"));
        ServerHost m_Server;

        public FileManagementTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
            StartServer();
        }

        public void Dispose()
        {
            if (CalraToApp.Instance) Quit();
            if (m_Server != null) StopServer();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        void StartServer() => m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;

        void StopServer() { Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait(); m_Server = null; }

        static T Service<T>() => DependencyInjectionService.GetService<T>();

        // The app as the player starts it (CalraToApp runs Startup), signed in through the user manager.
        static void Start()
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp" });
            Assert.True(UnityPlayerLoop.RunUntil(() => Service<ILocalizationController>()?.IsInitialized() == true, 10f));
            var login = Service<IUserManager>().LoginUserAsync("anna@calrato.example", "Anna-2026", true);
            Assert.True(UnityPlayerLoop.RunUntil(() => login.IsCompleted, 20f));
            Assert.True(login.Result.SuccesfullyLoggedIn);
        }

        static void Quit()
        {
            bool done = false;
            CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            UnityPlayerLoop.Shutdown();
            Assert.True(UnityPlayerLoop.RunUntil(() => done, 10f));
        }

        static string Tree(BaseFileController item) => item is CalraToFolderController folder
            ? item.Model.Name + "(" + string.Join(",", folder.FolderModel.Children.Select(Tree)) + ")" : item.Model.Name;

        static CalraToFileController File(string name) => (CalraToFileController)Service<ICalraToFileManager>()
            .GetAllFilesUnderFolder(Service<ICalraToFileManager>().RootFolder).Single(x => x.Model.Name == name);

        static void WaitForDownloads() => Assert.True(UnityPlayerLoop.RunUntil(() => Service<ICalraToFileManager>().RootFolder != null && !Service<IDownloadManager>().IsDownloading
            && Service<ICalraToFileManager>().GetAllFilesUnderFolder(Service<ICalraToFileManager>().RootFolder).All(x => x.Model.FileState.Value == FileStates.COMPLETED), 30f));

        [Fact]
        public void StoreIsSyncedAfterSignInAndItsFilesDownloaded()
        {
            Start();
            var files = Service<ICalraToFileManager>();
            WaitForDownloads();

            Assert.Equal("CalraTo Demo s.r.o.(Marketing(Kampaně(Ukázka Kampaně.mp4),Brožura Léto.docx,Katalog Produktů.PDF),Sales(Animation Tour.pptx,Product Overview.pptx,Viewer Tour.pptx,Visitor Survey.pptx),Ceník ZÁKAZNÍCI.xlsx,Coffee Machine.ar,Price List.pdf)", Tree(files.RootFolder));
            Assert.Same(files.RootFolder, Service<ICurrentFolderController>().CurrentFolder.Value);
            var pdf = File("Price List.pdf");
            string downloaded = Path.Combine(pdf.FileModel.Path, "1_0", "Presentation.json");
            using (var archive = ZipFile.OpenRead(Path.Combine(ServerHost.DefaultDataFolder, "files", "102", "1_0.aiv")))
            using (var entry = new StreamReader(archive.GetEntry("Presentation.json").Open()))
                Assert.Equal(entry.ReadToEnd(), System.IO.File.ReadAllText(downloaded));
            Assert.StartsWith(Service<IPathManager>().GetOfflineUserStoragesPath(1), downloaded);
            Assert.True(System.IO.File.Exists(pdf.Model.Thumbnail.Path));
            Assert.Equal("3", System.IO.File.ReadAllText(Path.Combine(Service<IPathManager>().AssetBundlesPath, "engine.version")));
        }

        [Fact]
        public void StoreKeptOfflineIsShownWhenTheServerCannotBeReached()
        {
            Start();
            WaitForDownloads();

            Quit();
            StopServer();
            Start();
            var files = Service<ICalraToFileManager>();
            Assert.True(UnityPlayerLoop.RunUntil(() => files.RootFolder != null && !files.IsSyncing(), 20f));
            Assert.Equal("CalraTo Demo s.r.o.(Marketing(Kampaně(Ukázka Kampaně.mp4),Brožura Léto.docx,Katalog Produktů.PDF),Sales(Animation Tour.pptx,Product Overview.pptx,Viewer Tour.pptx,Visitor Survey.pptx),Ceník ZÁKAZNÍCI.xlsx,Coffee Machine.ar,Price List.pdf)", Tree(files.RootFolder));
            Assert.Equal(FileStates.COMPLETED, File("Product Overview.pptx").Model.FileState.Value);
        }
    }
}
