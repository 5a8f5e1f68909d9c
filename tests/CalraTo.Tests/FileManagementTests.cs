using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.Api;
using CalraTo.App.Controllers;
using CalraTo.Data;
using CalraTo.DeviceManagement;
using CalraTo.DownloadManagement;
using CalraTo.FileManagement;
using CalraTo.FileManagement.CalraToFiles;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.LocationManagement;
using CalraTo.SettingsManagement;
using CalraTo.SettingsManagement.Models;
using CalraTo.SyncManagement;
using CalraTo.UserManagement;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // The company store synced after sign-in, through the file services joined as Startup joins them, against the server stand-in.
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
            UnityPlayerLoop.Shutdown();
            if (m_Server != null) StopServer();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        void StartServer() => m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;

        void StopServer() { Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait(); m_Server = null; }

        static T Service<T>() => DependencyInjectionService.GetService<T>();

        static void Boot()
        {
            UnityPlayerLoop.Boot(typeof(ApiManager).Assembly, new string[0]);
            DependencyInjectionService.DestroyAllServices();
            DependencyInjectionService.AddSingleton<CalraToDbContext>(new CalraToDbContext());
            DependencyInjectionService.AddService<IAppSettingsController, AppSettingsController>();
            DependencyInjectionService.AddService<IHttpService, HttpService>();
            DependencyInjectionService.AddService<IApiManager, ApiManager>();
            DependencyInjectionService.AddService<IPathManager, PathManager>();
            DependencyInjectionService.AddService<IFileManager, FileManager>();
            DependencyInjectionService.AddService<IUserManager, UserManager>();
            DependencyInjectionService.AddService<IDownloadManager, DownloadManager>();
            DependencyInjectionService.AddService<ILocalizationController, LocalizationController>();
            DependencyInjectionService.AddService<ISyncManager, SyncManager>();
            DependencyInjectionService.AddService<IFileSystem, FileSystem>();
            DependencyInjectionService.AddService<ICalraToFileManager, CalraToFileManager>();
            DependencyInjectionService.AddSingleton<ISettingsController>(new NoSettings());
            DependencyInjectionService.AddService<ILocationController, LocationController>();
            DependencyInjectionService.AddService<IDeviceController, DeviceController>();
            DependencyInjectionService.AddService<ICurrentFolderController, CurrentFolderController>();
            Service<CalraToDbContext>().InitializeDatabase();
            DependencyInjectionService.CompleteConfiguration();
            var settings = Service<IAppSettingsController>().LoadAppSettingsAsync();
            Assert.True(UnityPlayerLoop.RunUntil(() => settings.IsCompleted, 10f));
        }

        static void Login()
        {
            var login = Service<IUserManager>().LoginUserAsync("anna@calrato.example", "Anna-2026", true);
            Assert.True(UnityPlayerLoop.RunUntil(() => login.IsCompleted, 20f));
            Assert.True(login.Result.SuccesfullyLoggedIn);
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
            Boot();
            Login();
            var files = Service<ICalraToFileManager>();
            WaitForDownloads();

            Assert.Equal("CalraTo Demo s.r.o.(Sales(Product Overview.pptx),Price List.pdf)", Tree(files.RootFolder));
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
            Boot();
            Login();
            WaitForDownloads();

            UnityPlayerLoop.Shutdown();
            StopServer();
            Boot();
            Login();
            var files = Service<ICalraToFileManager>();
            Assert.True(UnityPlayerLoop.RunUntil(() => files.RootFolder != null && !files.IsSyncing(), 20f));
            Assert.Equal("CalraTo Demo s.r.o.(Sales(Product Overview.pptx),Price List.pdf)", Tree(files.RootFolder));
            Assert.Equal(FileStates.COMPLETED, File("Product Overview.pptx").Model.FileState.Value);
        }

        class NoSettings : ISettingsController
        {
            public event EventHandler<string> LanguageSettingsChanged { add { } remove { } }
            public event EventHandler<string> LanguageSettingsLoaded { add { } remove { } }
            public SettingModel GetSetting(string settingId) => null;
            public void UpdateSetting(string settingId, string value) { }
            public Sprite GetUserAvatar() => null;
            public void CmModChanged(bool value) { }
            public void ClearCache() { }
            public void ResetAppData() { }
            public void LogoutUser() { }
            public void Dispose() { }
        }
    }
}
