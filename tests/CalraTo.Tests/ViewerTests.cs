using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.App;
using CalraTo.Data;
using CalraTo.DownloadManagement;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.LocalizationManagement;
using CalraTo.MeetingsManagement;
using CalraTo.SettingsManagement;
using CalraTo.Shared;
using CalraTo.UserManagement;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // The viewer run from the files screen as the player shows it (a presentation tile's run button), signed in against the
    // server stand-in; scene "PresentationViewer" and its prefabs as the README's player command line gives them.
    [Collection("PlayerLoop")]
    public class ViewerTests : IDisposable
    {
        static readonly KeyValuePair<string, string[]>[] s_Scenes =
        {
            new KeyValuePair<string, string[]>("LoginScreen", new[] { "LoginView" }),
            new KeyValuePair<string, string[]>("HomeScreen", new[] { "UserMenuView" }),
            new KeyValuePair<string, string[]>("FilesScreen", new[] { "CurrentFolderView", "StatusBarView", "RenroRix" }),
            new KeyValuePair<string, string[]>("PresentationViewer", new[] { "ScreenFader", "FadeOutOnEnabled", "PresentationBehaviour", "PresentationInputSystem", "ToolBoxManager", "SlideAssetPoolingSystem", "PresentationConvertorView" }),
        };
        static readonly Dictionary<string, string[]> s_With = new Dictionary<string, string[]>
        {
            ["CurrentFolderView/m_FileGridPrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_FileRowPrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_UpToParentGridPrefab"] = new[] { "Button", "UpToParentView" },
            ["CurrentFolderView/m_UpToParentRowPrefab"] = new[] { "Button", "UpToParentView" },
            ["StatusBarView/m_SearchView/m_FilePrefab"] = new[] { "CalraToFileView" },
            ["StatusBarView/m_SearchView/m_RowLayoutFilePrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_FilesGridContent"] = new[] { "ContentSizeFitter" },
            ["CurrentFolderView/m_FilesRowContent"] = new[] { "ContentSizeFitter" },
            ["StatusBarView/m_SyncInfoObject"] = new[] { "CalraToSyncInfoView" },
            ["StatusBarView/m_BtnSearch"] = new[] { "Image" },
            ["StatusBarView/m_BtnToggleLayout"] = new[] { "Image" },
            ["StatusBarView/m_SearchView/m_BtnClearSearch"] = new[] { "Image" },
            ["StatusBarView/m_SearchView/m_BtnCloseSearch"] = new[] { "Image" },
            ["StatusBarView/m_SearchView/m_InputSearchField"] = new[] { "Text" },
            ["StatusBarView"] = new[] { "Image" },
            ["PresentationBehaviour/m_SlideCanvas"] = new[] { "CanvasScaler" },
            ["PresentationBehaviour/m_SlidePrefab"] = new[] { "Slide" },
            ["PresentationBehaviour/m_UIManager/m_ThumbnailsView/m_ThumbnailPrefab"] = new[] { "SlideThumbnailView", "RawImage" },
            ["SlideAssetPoolingSystem/m_ObjectPrefab"] = new[] { "RawImage", "InputToolBox", "BoxCollider" },
        };
        static readonly string[] s_Set =
        {
            "StatusBarView/m_SearchView.m_FilesHolder=CurrentFolderView/m_FilesGridContent",
            "StatusBarView/m_SearchView.m_RowLayoutFilesHolder=CurrentFolderView/m_FilesRowContent",
            "StatusBarView/m_SearchView/m_InputSearchField.m_TextComponent=StatusBarView/m_SearchView/m_InputSearchField",
            "CurrentFolderView.m_BtnEndMeeting=StatusBarView/m_BtnEndMeeting",
            "CurrentFolderView/m_EndMeetingDialog.m_IsActive=0",
            "PresentationConvertorView/m_UI.m_IsActive=0",
            "SlideAssetPoolingSystem/m_ObjectPrefab.DefaultToolBox=",
        };
        const string Grid = "CurrentFolderView/m_FilesGridContent/";
        const string Slides = "PresentationBehaviour/m_SlideParent/";
        const string UI = "PresentationBehaviour/m_UIManager/";

        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-viewer-" + Guid.NewGuid().ToString("N"));
        readonly ServerHost m_Server;

        public ViewerTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
            m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;
        }

        public void Dispose()
        {
            if (CalraToApp.Instance)
            {
                var stopped = CalraToApp.Instance.StopAppActivity();
                UnityPlayerLoop.RunUntil(() => stopped.IsCompleted, 10f);
                bool done = false;
                CalraToApp.Instance.OnDestroyCompleted += () => done = true;
                UnityPlayerLoop.Shutdown();
                UnityPlayerLoop.RunUntil(() => done, 10f);
            }
            ResetSingletons();
            Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        // As a new start of the player: the singletons' statics as the scripts' domain is loaded again.
        internal static void ResetSingletons()
        {
            foreach (var type in typeof(CalraToApp).Assembly.GetTypes())
                for (var t = type.BaseType; t != null; t = t.BaseType)
                    if (t.IsGenericType && !t.ContainsGenericParameters && t.GetGenericTypeDefinition() == typeof(Singleton<>))
                        foreach (var name in new[] { "isQuit", "instance" })
                            t.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, name == "isQuit" ? (object)false : null);
        }

        static T Service<T>() => DependencyInjectionService.GetService<T>();

        // Signs in through the login view, starts a meeting (the way to the files screen) and opens the Sales folder once its
        // presentations are downloaded.
        static void Start()
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp", "LoginView" }, s_Scenes, s_With, s_Set);
            Assert.True(UnityPlayerLoop.RunUntil(() => Service<ILocalizationController>()?.IsInitialized() == true, 10f));
            UnityPlayerLoop.TypeText("LoginView/m_UsernameInput", "anna@calrato.example");
            UnityPlayerLoop.TypeText("LoginView/m_PasswordInput", "Anna-2026");
            UnityPlayerLoop.Click("LoginView/m_LoginButton");
            Assert.True(UnityPlayerLoop.RunUntil(() => Find("UserMenuView") != null && Service<ICalraToFileManager>().RootFolder != null, 20f));
            Service<IMeetingsController>().StartMeeting();
            Assert.True(UnityPlayerLoop.RunUntil(() => Find(Grid + "Price List.pdf") != null, 20f));
            Click(Grid + "Sales/m_BtnRunPresentation");
            Assert.True(UnityPlayerLoop.RunUntil(() => Find(Grid + "Viewer Tour.pptx") != null
                && new[] { "Viewer Tour.pptx", "Product Overview.pptx" }.All(x => File(x).Model.FileState.Value == FileStates.COMPLETED), 60f));
        }

        static CalraToFileController File(string name) => (CalraToFileController)Service<ICalraToFileManager>()
            .GetAllFilesUnderFolder(Service<ICalraToFileManager>().RootFolder).Single(x => x.Model.Name == name);

        static SlideManager SlideManager => Singleton<PresentationControlsBehaviour>.Instance.SlideManager;

        // Runs the presentation from its tile and waits for the viewer to show its first slide.
        static void Run(string name)
        {
            Click(Grid + name + "/m_BtnRunPresentation");
            Assert.True(UnityPlayerLoop.RunUntil(() => Find("PresentationBehaviour") != null && SlideManager?.ActualSlideID == 1
                && !Find("PresentationBehaviour/m_LoadingManager/m_UI").activeSelf, 20f));
            UnityPlayerLoop.RunFrames(5);
        }

        static GameObject Find(string path) => UnityPlayerLoop.Find(path);

        static void Shown(int slide) => Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager.ActualSlideID == slide, 10f));

        [Fact]
        public void PresentationRunFromItsTileShowsItsFirstSlidePlacedFromTheAtlases()
        {
            Start();
            Run("Viewer Tour.pptx");

            var slide = Find(Slides + "slide1");
            Assert.True(slide.activeInHierarchy);
            var background = Find(Slides + "slide1/Background").GetComponent<RawImage>();
            Assert.Equal((1024, 2048), (background.mainTexture.width, background.mainTexture.height));
            Assert.Equal((0f, -540f / 2048, 960f / 1024, 540f / 2048), (background.uvRect.x, background.uvRect.y, background.uvRect.width, background.uvRect.height));
            var title = Find(Slides + "slide1/Title");
            Assert.Equal(new Vector2(80, -40), ((RectTransform)title.transform).anchoredPosition);
            Assert.Equal(new Vector2(800, 120), ((RectTransform)title.transform).sizeDelta);
            var uv = title.GetComponent<RawImage>().uvRect;
            Assert.Equal((0f, -120f / 1024, 800f / 1024, 120f / 1024), (uv.x, uv.y, uv.width, uv.height));
            Assert.Equal(1f, Find("PresentationBehaviour/m_LoadingManager/m_LoadingImage").GetComponent<Image>().fillAmount, 1);
        }

        static void Click(string path)
        {
            Assert.True(UnityPlayerLoop.Click(path));
            UnityPlayerLoop.RunFrames(3);
        }

        static void Key(KeyCode key)
        {
            UnityPlayerLoop.Key(key);
            UnityPlayerLoop.RunFrames(3);
        }

        static bool Prepared(int slide) => SlideManager.GetIsSlidePrepared(slide);

        [Fact]
        public void PresentationWhoseFolderIsMissingReportsTheError()
        {
            Start();
            var file = File("Viewer Tour.pptx");
            Directory.Delete(Path.Combine(file.FileModel.Path, file.GetAivName()), true);
            var errors = new List<string>();
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
            Application.logMessageReceived += log;
            try
            {
                Click(Grid + "Viewer Tour.pptx/m_BtnRunPresentation");
                UnityPlayerLoop.RunFrames(10);
            }
            finally { Application.logMessageReceived -= log; }

            Assert.Contains("PRESENTATION VIEWER INIT ERROR: PRESENTATION_NOT_FOUND", errors);
            Assert.Null(Find("PresentationBehaviour"));
            Assert.NotNull(Find("CurrentFolderView"));
        }

        [Fact]
        public void OldSingleFilePresentationIsSplitFirstUnderTheConvertingOverlay()
        {
            Start();
            bool overlayShown = false;
            EventHandler began = (sender, e) => overlayShown = Find("PresentationConvertorView/m_UI").activeSelf;
            Assert.True(UnityPlayerLoop.Click(Grid + "Product Overview.pptx/m_BtnRunPresentation"));
            Assert.True(UnityPlayerLoop.RunUntil(() => Find("PresentationConvertorView") != null, 10f));
            PresentationManager.OnPresentationConvertBegan += began;
            try { Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager?.ActualSlideID == 1, 20f)); }
            finally { PresentationManager.OnPresentationConvertBegan -= began; }

            var folder = Common.CurrentPresentationPath;
            Assert.True(System.IO.File.Exists(Path.Combine(folder, "NewPresentation.json")));
            Assert.Equal(3, Directory.GetFiles(folder, "NewPresentation-*.json").Length);
            Assert.True(overlayShown);
            Assert.False(Find("PresentationConvertorView/m_UI").activeSelf);
            Assert.Equal(3, SlideManager.Presentation.Slides.Count);
            Assert.Equal(new Vector2(1280, 720), SlideManager.SlideSize);
        }

        [Fact]
        public void SlidesAreReachedThroughThumbnailsArrowsAndKeysWithTheirNeighboursPrepared()
        {
            Start();
            Run("Viewer Tour.pptx");
            Assert.True(Prepared(2));
            Assert.False(Find(UI + "m_ThumbnailsView/m_ThumbnailsParent").activeSelf);

            Click(UI + "m_ThumbnailsButton");
            Click(UI + "m_ThumbnailsView/m_ThumbnailsParent/Thumbnail3/m_Button");
            Shown(3);
            Assert.True(Prepared(2));
            Assert.False(Prepared(1));
            Assert.Equal(0, Find(Slides + "slide1").transform.childCount);
            Assert.Equal(new Vector2(-2 * 960, 0), ((RectTransform)Find("PresentationBehaviour/m_SlideParent").transform).anchoredPosition);

            Click(UI + "m_PreviousButton");
            Shown(2);
            Assert.True(Prepared(1));
            Key(KeyCode.RightArrow);
            Shown(3);
            Key(KeyCode.LeftArrow);
            Key(KeyCode.LeftArrow);
            Shown(1);
            Assert.False(Prepared(3));
        }

        [Fact]
        public void SlideShownAgainComesBackAsItWasLeft()
        {
            Start();
            Run("Viewer Tour.pptx");
            Assert.False(Find(Slides + "slide1/Detail").activeSelf);
            Click(Slides + "slide1/Title");
            Assert.True(UnityPlayerLoop.RunUntil(() => Find(Slides + "slide1/Detail").activeSelf, 5f));

            Key(KeyCode.RightArrow);
            Key(KeyCode.RightArrow);
            Shown(3);
            Assert.Null(Find(Slides + "slide1/Detail"));
            Key(KeyCode.LeftArrow);
            Key(KeyCode.LeftArrow);
            Shown(1);
            UnityPlayerLoop.RunFrames(5);
            Assert.True(Find(Slides + "slide1/Detail").activeSelf);
        }

        [Fact]
        public void EachSlideViewIsRecordedInTheMeetingStatistics()
        {
            Start();
            Run("Viewer Tour.pptx");
            Key(KeyCode.RightArrow);
            Shown(2);
            Key(KeyCode.RightArrow);
            Shown(3);

            var meeting = Service<IMeetingStatisticsController>().ActivePresentationMeeting;
            Assert.Equal(120, meeting.IdContentMetadata);
            // The statistics are stored as they come: read until the third is there.
            int[] recorded = null;
            Task<List<CalraTo.Data.Models.Data.PresentationMeetingsStatisticsDataModel>> read = null;
            Assert.True(UnityPlayerLoop.RunUntil(() =>
            {
                if (read?.IsCompleted == true)
                    recorded = read.Result.Where(x => x.Action == PresentationStatisticsActionsEnum.GoToSlide).Select(x => x.SlideNumber).ToArray();
                if (read == null || read.IsCompleted)
                    read = Task.Run(() => Service<CalraToDbContext>().GetPresentationMeetingStatisticsAsync(meeting.LocalDbId));
                return recorded?.Length == 3;
            }, 10f));
            Assert.Equal(new[] { 1, 2, 3 }, recorded);
        }

        [Fact]
        public void SlideLinkOpensAnotherPresentation()
        {
            Start();
            Run("Viewer Tour.pptx");
            Key(KeyCode.RightArrow);
            Key(KeyCode.RightArrow);
            Shown(3);
            var first = SlideManager;

            Click(Slides + "slide3/OpenOverview");
            Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager != first && SlideManager?.ActualSlideID == 1, 20f));
            Assert.Equal(101, Common.SelectedPresentationId);
            Assert.Equal(new Vector2(1280, 720), SlideManager.SlideSize);
            Assert.Equal(101, Service<IMeetingStatisticsController>().ActivePresentationMeeting.IdContentMetadata);
            Assert.Contains(Service<IMeetingStatisticsController>().PresentationMeetings.Cast<CalraTo.MeetingsManagement.Models.PresentationMeeting>(), x => x.IdContentMetadata == 120);
        }

        [Fact]
        public void ThreeDContentOfASlideIsShownWithItsSlide()
        {
            Start();
            Run("Viewer Tour.pptx");
            var turbine = Find("PresentationBehaviour/m_AssetBundlesParent/Turbine");
            Assert.False(turbine.activeSelf);
            Assert.NotNull(Find("PresentationBehaviour/m_AssetBundlesParent/Turbine/Blades"));

            Key(KeyCode.RightArrow);
            Shown(2);
            Assert.True(turbine.activeSelf);
            Key(KeyCode.RightArrow);
            Shown(3);
            Assert.False(turbine.activeSelf);
        }

        [Fact]
        public void ThreeDContentOpensAnotherPresentation()
        {
            Start();
            Run("Viewer Tour.pptx");
            Key(KeyCode.RightArrow);
            Shown(2);
            var first = SlideManager;

            Click("PresentationBehaviour/m_AssetBundlesParent/Turbine/OpenOverview");
            Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager != first && SlideManager?.ActualSlideID == 1, 20f));
            Assert.Equal(101, Common.SelectedPresentationId);
            Assert.Equal(101, Service<IMeetingStatisticsController>().ActivePresentationMeeting.IdContentMetadata);
            Assert.Contains(Service<IMeetingStatisticsController>().PresentationMeetings.Cast<CalraTo.MeetingsManagement.Models.PresentationMeeting>(), x => x.IdContentMetadata == 120);
        }

        [Fact]
        public void KioskModeKeepsTheViewerUntilThePinIsGiven()
        {
            Start();
            Service<ISettingsController>().UpdateSetting("kiosk-use-kiosk", "True");
            Service<ISettingsController>().UpdateSetting("kiosk-pin", "2468");
            Run("Viewer Tour.pptx");

            Click(UI + "m_CloseButton");
            Assert.True(Find("PresentationBehaviour/m_KioskModeView").activeSelf);
            UnityPlayerLoop.TypeText("PresentationBehaviour/m_KioskModeView/m_PinInput", "1111");
            Click("PresentationBehaviour/m_KioskModeView/m_ConfirmButton");
            UnityPlayerLoop.RunFrames(10);
            Assert.Equal("Wrong PIN", Find("PresentationBehaviour/m_KioskModeView/m_ErrorText").GetComponent<Text>().text);
            Assert.NotNull(Find("PresentationBehaviour"));

            UnityPlayerLoop.TypeText("PresentationBehaviour/m_KioskModeView/m_PinInput", "2468");
            Click("PresentationBehaviour/m_KioskModeView/m_ConfirmButton");
            Assert.True(UnityPlayerLoop.RunUntil(() => Find("PresentationBehaviour") == null && Find("CurrentFolderView") != null, 10f));
        }

        [Fact]
        public void LeavingTheViewerClosesTheMeetingWithWhatWasShownAndGoesBackToTheFiles()
        {
            Start();
            Run("Viewer Tour.pptx");
            var atlas = Find(Slides + "slide1/Title").GetComponent<RawImage>().mainTexture;
            Key(KeyCode.RightArrow);
            Shown(2);

            Click(UI + "m_CloseButton");
            Assert.True(UnityPlayerLoop.RunUntil(() => Find("PresentationBehaviour") == null && Find("CurrentFolderView") != null, 10f));
            Assert.Null(Service<IMeetingStatisticsController>().ActivePresentationMeeting);
            Assert.False(atlas);

            var meetings = Service<IMeetingsController>();
            var closed = meetings.CloseMeeting("Visit at Acme", "", "", "");
            Assert.True(UnityPlayerLoop.RunUntil(() => closed.IsCompleted, 20f));
            var listed = meetings.GetMeetings(false, 10, 0);
            Assert.True(UnityPlayerLoop.RunUntil(() => listed.IsCompleted, 20f));
            var shown = listed.Result.Single(x => x.Title == "Visit at Acme").PresentationMeetings.Single();
            Assert.Equal(120, shown.IdContentMetadata);
            Assert.Equal(new[] { PresentationStatisticsActionsEnum.GoToSlide, PresentationStatisticsActionsEnum.GoToSlide, PresentationStatisticsActionsEnum.CloseOrLeaveSlide },
                shown.PresentationStatistics.Select(x => x.Action));
            Assert.Equal(new[] { 1, 2, 2 }, shown.PresentationStatistics.Select(x => x.SlideNumber));
        }
    }
}
