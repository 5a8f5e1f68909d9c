using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.App;
using CalraTo.AR;
using CalraTo.DownloadManagement;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.LocalizationManagement;
using CalraTo.MeetingsManagement;
using CalraTo.Serializers;
using CalraTo.SettingsManagement;
using CalraTo.Transports;
using CalraTo.UserManagement;
using CalraTo.XR.Viewer;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using Xunit;

namespace CalraTo.Tests
{
    // The AR viewer: an AR file opened in the app as the player starts it (server stand-in), and scene "ArViewer" itself.
    [Collection("PlayerLoop")]
    public class ArViewerTests : IDisposable
    {
        static readonly string[] s_ArViewer = { "AssetBundleHandler", "ARSession", "ArViewerManager", "ArFoundationController", "CalraTo.AR.UI.UIManager" };
        static readonly Dictionary<string, string[]> s_With = new Dictionary<string, string[]>
        {
            ["ArFoundationController"] = new[] { "ARRaycastManager", "ARPlaneManager", "ARPointCloudManager" },
            ["CurrentFolderView/m_FileGridPrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_FilesGridContent"] = new[] { "ContentSizeFitter" },
        };
        const string Tile = "CurrentFolderView/m_FilesGridContent/Coffee Machine.ar";
        static readonly string s_Bundle = Path.Combine(ServerHost.DefaultDataFolder, "bundles", "asset-bundles-xr", "ar", "1U2_1", "coffeemachine_v1U2_1_standalone.unity3d");
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-ar-" + Guid.NewGuid().ToString("N"));
        ServerHost m_Server;

        public ArViewerTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
            ARDevice.Clear();
            // A player quits once; the tests boot again in one process, so the XR event manager's quit flag is cleared.
            typeof(CalraTo.XR.EventSystem.Singleton<CalraTo.XR.EventSystem.XrEventManager>).GetField("isQuit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }

        public void Dispose()
        {
            bool done = !CalraToApp.Instance;
            if (!done) CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            UnityPlayerLoop.Shutdown();
            UnityPlayerLoop.RunUntil(() => done, 10f);
            if (m_Server != null) Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            if (Directory.Exists(m_Folder)) Directory.Delete(m_Folder, true);
        }

        static T Service<T>() => DependencyInjectionService.GetService<T>();

        static bool Active(string path) => UnityPlayerLoop.Find(path).activeInHierarchy;

        static CalraToArState State => ArViewerManager.Instance.State;

        // The app signed in, its store downloaded, a meeting started: the files screen shows the AR file's tile, whose run opens it.
        void OpenArFile()
        {
            m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp" }, new[] { new KeyValuePair<string, string[]>("ArViewer", s_ArViewer),
                new KeyValuePair<string, string[]>("FilesScreen", new[] { "CurrentFolderView" }), new KeyValuePair<string, string[]>("HomeScreen", new string[0]) }, s_With);
            Assert.True(UnityPlayerLoop.RunUntil(() => Service<ILocalizationController>()?.IsInitialized() == true, 10f));
            var login = Service<IUserManager>().LoginUserAsync("anna@calrato.example", "Anna-2026", true);
            Assert.True(UnityPlayerLoop.RunUntil(() => login.IsCompleted, 20f) && login.Result.SuccesfullyLoggedIn);
            var files = Service<ICalraToFileManager>();
            Assert.True(UnityPlayerLoop.RunUntil(() => files.RootFolder != null && !Service<IDownloadManager>().IsDownloading
                && files.GetAllFilesUnderFolder(files.RootFolder).All(x => x.Model.FileState.Value == FileStates.COMPLETED || x.Model.OnDemand), 30f));
            Service<IMeetingsController>().StartMeeting();
            Assert.True(UnityPlayerLoop.RunUntil(() => UnityPlayerLoop.Find(Tile) != null, 10f));
            UnityPlayerLoop.RunFrames(2); // the tile's Start
            Click(Tile + "/m_BtnRunPresentation");
            Assert.True(UnityPlayerLoop.RunUntil(() => ArViewerManager.Instance?.State == CalraToArState.SurfaceSearching, 10f));
        }

        static CalraToFileController ArFile() => (CalraToFileController)Service<ICalraToFileManager>()
            .GetAllFilesUnderFolder(Service<ICalraToFileManager>().RootFolder).Single(x => x.Model.Name == "Coffee Machine.ar");

        static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        // A meeting uploaded to the server with the AR file among its presentations.
        static bool ShowsArFile(System.Text.Json.Nodes.JsonObject meeting) =>
            (meeting["PresentationMeetings"] as System.Text.Json.Nodes.JsonArray)?.Any(x => (int)x["IdContentMetadata"] == 140) == true;

        static T Run<T>(Func<Task<T>> action)
        {
            var task = action();
            Assert.True(UnityPlayerLoop.RunUntil(() => task.IsCompleted, 20f));
            return task.GetAwaiter().GetResult();
        }

        static void Click(string path) => Assert.True(UnityPlayerLoop.Click(path));

        static GameObject Model => UnityPlayerLoop.Find("AssetBundleHandler/CoffeeMachine(Clone)");

        static string Shown(string path) => UnityPlayerLoop.Tree(path).Split('\n')[0];

        // Scene "ArViewer" alone, handed a bundle file as the app's XR viewer hands it.
        static void StartViewer(string bundle, CalraToArState until = CalraToArState.SurfaceSearching)
        {
            new XrViewerConnector { Data = new XRViewerData { FilePath = bundle, AssetBundleName = "CoffeeMachine", AssetVersion = 1 } };
            UnityPlayerLoop.Boot(typeof(ArViewerManager).Assembly, s_ArViewer, null, s_With);
            Assert.True(UnityPlayerLoop.RunUntil(() => State == until, 10f));
        }

        // A surface found, then a tap on it (screen point; the camera at the origin looks along z).
        static void Place()
        {
            ARDevice.AddSurface(new Vector3(0f, -1f, 2f), new Vector2(2f, 2f));
            Assert.True(UnityPlayerLoop.RunUntil(() => State == CalraToArState.ObjectPlacing, 5f));
            Input.Tap(new Vector2(960f, 200f));
            Assert.True(UnityPlayerLoop.RunUntil(() => State == CalraToArState.Presentation, 5f));
            UnityPlayerLoop.RunFrames(2); // the model's Start
        }

        [Fact]
        public void ArFileOpensTheArViewerWhichLoadsItsBundle()
        {
            OpenArFile();
            Assert.Equal("ArViewer", Scene);
            Assert.Equal("ar/coffeemachine", ArFile().XRAssetController.MetaData.URL);
            Assert.True(Active("UIManager/ScanScreen"));
            Assert.False(Active("UIManager/LoadingScreen"));
        }

        [Fact]
        public void LeavingRecordsThePresentationMeetingAndKeepsTheLightSetting()
        {
            OpenArFile();
            Assert.Equal("off", Shown("ArViewerManager/m_ToggleLightEstimation").Split('"')[1]);
            Click("ArViewerManager/m_ToggleLightEstimation");
            Assert.True(UnityPlayerLoop.Find("ArFoundationController/m_LightEstimation").GetComponent<LightEstimation>().enabled);

            Click("ArViewerManager/m_BtnExit");
            Assert.True(UnityPlayerLoop.RunUntil(() => Scene == "FilesScreen" && UnityPlayerLoop.Find(Tile) != null, 5f));
            Assert.True(Service<ISettingsController>().GetSetting("light-estimation").GetBool());
            Run(async () => { await Service<IMeetingsController>().CloseMeeting("AR demo"); return 0; });
            Assert.Equal("AR demo", (string)m_Server.State.Meetings.Single(ShowsArFile)["Title"]);
        }

        [Fact]
        public void ForcedCloseEndsThePresentationMeetingAtTheForcedTime()
        {
            OpenArFile();

            // 61 minutes in the background (the setting's 60 by default): the pause time the viewer noted is moved back rather than waited for.
            UnityPlayerLoop.Pause(true);
            var pausedAt = typeof(ArViewerManager).GetField("m_PausedTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var forced = ((DateTimeOffset)pausedAt.GetValue(ArViewerManager.Instance)).AddMinutes(-61);
            pausedAt.SetValue(ArViewerManager.Instance, forced);
            UnityPlayerLoop.Pause(false);
            Assert.True(UnityPlayerLoop.RunUntil(() => Scene == "HomeScreen" && m_Server.State.Meetings.Any(ShowsArFile), 10f));
            Assert.Null(UnityEngine.Object.FindObjectOfType<AutoCloseMeetingHandler>());
            Assert.Equal(forced.ToUnixTimeSeconds(), DateTimeOffset.Parse((string)m_Server.State.Meetings.Single(ShowsArFile)["End"]).ToUnixTimeSeconds());
        }

        [Fact]
        public void SurfaceFoundAndTapPlacesTheModel()
        {
            StartViewer(s_Bundle);
            UnityPlayerLoop.RunFrames(3);
            Assert.Equal(CalraToArState.SurfaceSearching, State);
            ARDevice.AddSurface(new Vector3(0f, -1f, 2f), new Vector2(2f, 2f));
            Assert.True(UnityPlayerLoop.RunUntil(() => State == CalraToArState.ObjectPlacing, 5f));
            Assert.True(Active("UIManager/ObjectPlaceScreen"));
            Assert.False(Active("UIManager/ScanScreen"));
            Input.Tap(new Vector2(960f, 1000f)); // above the horizon: no surface there
            UnityPlayerLoop.RunFrames(3);
            Assert.Null(Model);

            Input.Tap(new Vector2(960f, 200f));
            Assert.True(UnityPlayerLoop.RunUntil(() => State == CalraToArState.Presentation, 5f));
            Assert.Equal(new Vector3(0f, -1f, 2.75f), Model.transform.position, new ApproxVector());
            Assert.Equal(180f, Model.transform.rotation.eulerAngles.y, 1);
            Assert.True(Active("UIManager/MainScreen") && Active("UIManager/BtnMenu"));
            Assert.False(Active("UIManager/ObjectPlaceScreen"));
            Assert.Equal("coffeemachine - ver. 1", UnityPlayerLoop.Find("UIManager/TxtInfo").GetComponent<Text>().text);
        }

        [Fact]
        public void MissingBundleIsShownAsNotLoaded()
        {
            StartViewer(Path.Combine(m_Folder, "missing.unity3d"), CalraToArState.LoadingContent);
            Assert.True(UnityPlayerLoop.RunUntil(() => Active("UIManager/ContentNotLoadedWindow"), 5f));
            UnityPlayerLoop.RunFrames(3);
            Assert.Equal(CalraToArState.LoadingContent, State);
            Assert.False(Active("UIManager/LoadingScreen"));
        }

        [Fact]
        public void PlacedModelIsScaledRotatedAndMoved()
        {
            StartViewer(s_Bundle);
            Place();
            Click("ArViewerManager/m_BtnScaleAndRotate");
            Assert.Equal(CalraToArState.PresentationEditing, State);
            Assert.True(Active("UIManager/ScaleAndRotateScreen"));
            Click("ArViewerManager/m_BtnScaleUp");
            Click("ArViewerManager/m_BtnRotateRight");
            Click("ArViewerManager/m_BtnDone");
            Assert.False(Active("UIManager/ScaleAndRotateScreen"));
            Assert.Equal(new Vector3(1.25f, 1.25f, 1.25f), Model.transform.localScale, new ApproxVector());
            Assert.Equal(195f, Model.transform.rotation.eulerAngles.y, 1);

            Click("ArViewerManager/m_BtnMove");
            Assert.True(Active("UIManager/MoveScreen"));
            Assert.Equal(CalraToArState.ObjectPlacing, State);
            Input.Tap(new Vector2(1200f, 200f));
            Assert.True(UnityPlayerLoop.RunUntil(() => State == CalraToArState.Presentation, 5f));
            Assert.False(Active("UIManager/MoveScreen"));
            Assert.Single(UnityPlayerLoop.Find("AssetBundleHandler").transform.Cast<Transform>());
            Assert.Equal(new Vector3(0.71f, -1f, 2.75f), Model.transform.position, new ApproxVector(0.01f));
            Assert.Equal(new Vector3(1.25f, 1.25f, 1.25f), Model.transform.localScale, new ApproxVector());
            Assert.Equal(195f, Model.transform.rotation.eulerAngles.y, 1);
        }

        [Fact]
        public void XrEventsLayersAndHelpersReactAsTheModelSetsThem()
        {
            StartViewer(s_Bundle);
            Place();
            const string model = "AssetBundleHandler/CoffeeMachine(Clone)/";
            Assert.True(Active(model + "Sign")); // "Welcome" thrown on start
            Click(model + "Body");               // "Brew" thrown on a tap
            Assert.Contains("Open=True", Shown(model + "Lid"));
            Click(model + "Buttons/BtnNextCup");
            Assert.Contains("Cups=1", Shown(model + "Lid"));
            Click(model + "Buttons/BtnNextCup");
            Assert.Contains("Cups=2", Shown(model + "Lid"));

            Assert.False(Active(model + "Steam"));
            Click(model + "Buttons/BtnSteam");
            Assert.True(Active(model + "Steam"));
            Click(model + "Buttons/BtnSteam");
            Assert.False(Active(model + "Steam"));
            Click(model + "Buttons/BtnSteamOnOff");
            Assert.True(Active(model + "Steam"));
            Click(model + "Buttons/BtnSteamOnOff");
            Assert.False(Active(model + "Steam"));

            Click(model + "Buttons/BtnRed");
            Assert.Equal("Red", UnityPlayerLoop.Find(model + "Body").GetComponent<MeshRenderer>().material.name);
        }

        [Fact]
        public void VideoInTheModelPlaysAndPauses()
        {
            StartViewer(s_Bundle);
            Place();
            var video = UnityPlayerLoop.Find("AssetBundleHandler/CoffeeMachine(Clone)/Screen").GetComponent<UnityEngine.Video.VideoPlayer>();
            Click("AssetBundleHandler/CoffeeMachine(Clone)/Buttons/BtnPlay");
            Assert.True(video.isPlaying);
            Click("AssetBundleHandler/CoffeeMachine(Clone)/Buttons/BtnPause");
            Assert.False(video.isPlaying);
        }

        [Fact]
        public void TextEntryWrittenIntoAPngIsReadBack()
        {
            Directory.CreateDirectory(m_Folder);
            var serializer = new BasicPngMetadataSerializer { PngData = File.ReadAllBytes(Path.Combine(ServerHost.DefaultDataFolder, "thumbnails", "Price List.pdf.png")), MetaName = "Comment", MetaData = "Shown at Acme" };
            serializer.Serialize();
            var transport = new FileTransport { FileName = Path.Combine(m_Folder, "comment.png") };
            transport.Save(serializer.PngData);

            var read = new BasicPngMetadataSerializer { PngData = transport.Load(), MetaName = "Comment" };
            read.Deserialize();
            Assert.Equal("Shown at Acme", read.MetaData);
            Assert.Equal("Shown at Acme", new CalraTo.XR.Utilities.ImageUtilities().GetMetadataFromImageForKey(transport.FileName, "Comment"));
            var texture = new Texture2D(2, 2);
            Assert.True(texture.LoadImage(transport.Load()));
            Assert.Equal(8, texture.width);
        }

        class ApproxVector : IEqualityComparer<Vector3>
        {
            readonly float m_Tolerance;
            public ApproxVector(float tolerance = 1e-3f) { m_Tolerance = tolerance; }
            public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude < m_Tolerance;
            public int GetHashCode(Vector3 v) => 0;
        }
    }
}
