using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.App;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.LocalizationManagement;
using CalraTo.MeetingsManagement;
using CalraTo.SearchEngine.Models;
using CalraTo.SearchEngine.SearchFilters;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // The files screen as the player shows it (scene FilesScreen, the README's start), signed in against the server stand-in.
    [Collection("PlayerLoop")]
    public class FilesScreenTests : IDisposable
    {
        const string Grid = "CurrentFolderView/m_FilesGridContent/", Row = "CurrentFolderView/m_FilesRowContent/", Sync = "StatusBarView/m_SyncInfoObject/";
        const string Search = "StatusBarView/m_SearchView/";
        static readonly KeyValuePair<string, string[]>[] s_Scenes =
        {
            new KeyValuePair<string, string[]>("LoginScreen", new[] { "LoginView" }),
            new KeyValuePair<string, string[]>("HomeScreen", new[] { "UserMenuView" }),
            new KeyValuePair<string, string[]>("FilesScreen", new[] { "CurrentFolderView", "StatusBarView", "PauseResumeDownload", "OpenAnotherApp" }),
        };
        static readonly Dictionary<string, string[]> s_With = new Dictionary<string, string[]>
        {
            ["CurrentFolderView/m_FileGridPrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_FileRowPrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_UpToParentGridPrefab"] = new[] { "Button", "UpToParentView" },
            ["CurrentFolderView/m_UpToParentRowPrefab"] = new[] { "Button", "UpToParentView" },
            ["CurrentFolderView/m_FilesGridContent"] = new[] { "ContentSizeFitter" },
            ["CurrentFolderView/m_FilesRowContent"] = new[] { "ContentSizeFitter" },
            ["StatusBarView/m_SearchView/m_FilePrefab"] = new[] { "CalraToFileView" },
            ["StatusBarView/m_SearchView/m_RowLayoutFilePrefab"] = new[] { "CalraToFileView" },
            ["StatusBarView/m_SyncInfoObject"] = new[] { "CalraToSyncInfoView" },
            ["StatusBarView/m_BtnSearch"] = new[] { "Image" },
            ["StatusBarView/m_BtnToggleLayout"] = new[] { "Image" },
            ["StatusBarView/m_SearchView/m_BtnClearSearch"] = new[] { "Image" },
            ["StatusBarView/m_SearchView/m_BtnCloseSearch"] = new[] { "Image" },
            ["StatusBarView/m_SearchView/m_InputSearchField"] = new[] { "Text" },
            ["StatusBarView"] = new[] { "Image" },
            ["OpenAnotherApp"] = new[] { "Button" },
        };
        readonly List<string> m_Set = new List<string>
        {
            "StatusBarView/m_SearchView.m_FilesHolder=CurrentFolderView/m_FilesGridContent",
            "StatusBarView/m_SearchView.m_RowLayoutFilesHolder=CurrentFolderView/m_FilesRowContent",
            "StatusBarView/m_SearchView/m_InputSearchField.m_TextComponent=StatusBarView/m_SearchView/m_InputSearchField",
            "CurrentFolderView.m_BtnEndMeeting=StatusBarView/m_BtnEndMeeting",
            "CurrentFolderView/m_EndMeetingDialog.m_IsActive=0",
            "OpenAnotherApp.m_OnClick=OpenAnotherApp.OpenApp",
        };
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-filesscreen-" + Guid.NewGuid().ToString("N"));
        ServerHost m_Server;

        public FilesScreenTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
            m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;
        }

        public void Dispose()
        {
            if (CalraToApp.Instance) Quit();
            m_Server?.Dispose();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        static T Service<T>() => DependencyInjectionService.GetService<T>();
        static GameObject Find(string path) => UnityPlayerLoop.Find(path);
        static string Text(string path) => Find(path).GetComponent<Text>().text;
        static Image Image(string path) => Find(path).GetComponent<Image>();
        static string[] Shown(string holder) => Find(holder.TrimEnd('/')).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
        // A tile's download state as shown: the state text while its status is up, else "".
        static string State(string tile) => Find(tile + "/m_DownloadStatusObject").activeSelf ? Text(tile + "/m_TxtDownloadState") : "";
        static float Progress(string tile) => Image(tile + "/m_ImgDownloadProgress").fillAmount;
        static string Local(string key) => Service<ILocalizationController>().GetLocalizationText(key);
        static bool Until(Func<bool> condition, float seconds = 20f) => UnityPlayerLoop.RunUntil(condition, seconds);
        static CalraToFileController File(string name) => (CalraToFileController)Service<ICalraToFileManager>()
            .GetAllFilesUnderFolder(Service<ICalraToFileManager>().RootFolder).Single(x => x.Model.Name == name);
        static bool AllDownloaded() => Service<ICalraToFileManager>().GetAllFilesUnderFolder(Service<ICalraToFileManager>().RootFolder)
            .All(x => x.Model.FileState.Value == FileStates.COMPLETED || x.Model.OnDemand);

        // Signs in through the login view and starts a meeting (the program's own way to the files screen) once the store is there.
        void Open()
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp", "LoginView" }, s_Scenes, s_With, m_Set);
            Assert.True(Until(() => Service<ILocalizationController>()?.IsInitialized() == true));
            UnityPlayerLoop.TypeText("LoginView/m_UsernameInput", "anna@calrato.example");
            UnityPlayerLoop.TypeText("LoginView/m_PasswordInput", "Anna-2026");
            UnityPlayerLoop.Click("LoginView/m_LoginButton");
            Assert.True(Until(() => Find("UserMenuView") != null && Service<ICalraToFileManager>().RootFolder != null));
            Service<IMeetingsController>().StartMeeting();
            Assert.True(Until(() => Find(Grid + "Price List.pdf") != null));
        }

        // Quits on the player's thread, so the screen's views go before the app's services are disposed.
        static void Quit()
        {
            var stopped = CalraToApp.Instance.StopAppActivity();
            Assert.True(Until(() => stopped.IsCompleted, 10f));
            bool done = false;
            CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            UnityPlayerLoop.Shutdown();
            Assert.True(Until(() => done, 10f));
        }

        [Fact]
        public void FoldersOpenWithTheirStyleAndTheLayoutSwitches()
        {
            Open();
            Assert.Equal(new[] { "Marketing", "Sales", "Ceník ZÁKAZNÍCI.xlsx", "Coffee Machine.ar", "Price List.pdf" }, Shown(Grid));
            Assert.True(Until(() => Image("CurrentFolderView/m_CustomizedBackground").sprite?.texture.width == 16));

            UnityPlayerLoop.Click(Grid + "Marketing/m_BtnRunPresentation");
            Assert.True(Until(() => Find(Grid + "Katalog Produktů.PDF") != null));
            Assert.Equal(new[] { "m_UpToParentGridPrefab(Clone)", "Kampaně", "Brožura Léto.docx", "Katalog Produktů.PDF" }, Shown(Grid));
            Assert.True(Until(() => Image("CurrentFolderView/m_CustomizedBackground").sprite?.texture.width == 32));
            Assert.Equal((Color)new Color32(0x0B, 0x1D, 0x33, 255), Image("StatusBarView").color);
            Assert.Equal((Color)new Color32(0xFF, 0xD1, 0x66, 255), Image("StatusBarView/m_BtnSearch").color);
            // The tiles stand out from the dark background.
            Assert.True(Until(() => Image(Grid + "Brožura Léto.docx/m_ImgBackground").color.r == 1f));

            UnityPlayerLoop.Click("StatusBarView/m_BtnToggleLayout");
            Assert.True(Until(() => Shown(Row).Length == 4));
            Assert.Equal(new[] { "m_UpToParentRowPrefab(Clone)", "Kampaně", "Brožura Léto.docx", "Katalog Produktů.PDF" }, Shown(Row));
            Assert.Empty(Shown(Grid));
            Assert.False(Find("CurrentFolderView/m_GridLayoutObject").activeSelf);

            UnityPlayerLoop.Click(Row + "m_UpToParentRowPrefab(Clone)");
            Assert.True(Until(() => Find(Row + "Price List.pdf") != null));
            Assert.Equal(new[] { "Marketing", "Sales", "Ceník ZÁKAZNÍCI.xlsx", "Coffee Machine.ar", "Price List.pdf" }, Shown(Row));
            Assert.Equal(new Color(0, 0, 0, 0.2f), Image("StatusBarView").color);
            Assert.Equal(16, Image("CurrentFolderView/m_CustomizedBackground").sprite.texture.width);
            Quit();
        }
    }
}
