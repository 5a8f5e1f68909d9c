using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalraTo.AR;
using CalraTo.MeetingsManagement;
using CalraTo.Serializers;
using CalraTo.SettingsManagement;
using CalraTo.Transports;
using CalraTo.XR.Viewer;
using CalraToServer;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using Xunit;

namespace CalraTo.Tests
{
    // The AR viewer: an AR file opened in the app as the player starts it (server stand-in), and scene "ArViewer" itself.
    [Collection("PlayerLoop")]
    public class ArViewerTests : LocalDataServices
    {
        /// <summary>
        /// Path of the AR file's tile under the files screen grid.
        /// </summary>
        const string Tile = Grid + "Coffee Machine.ar";
        /// <summary>
        /// The coffee machine bundle in the server's default data folder, which the standalone
        /// tests load directly.
        /// </summary>
        static readonly string s_Bundle = Path.Combine(ServerHost.DefaultDataFolder, "bundles", "asset-bundles-xr", "ar", "1U2_1", "coffeemachine_v1U2_1_standalone.unity3d");

        /// <summary>
        /// Reads the current ArViewerManager instance. It throws if there is none, so tests read it
        /// only after the viewer is booted or opened.
        /// </summary>
        static CalraToArState State => ArViewerManager.Instance.State;

        // The app signed in, its store downloaded, a meeting started: the files screen shows the AR file's tile, whose run opens it.
        void OpenArFile()
        {
            StartServer();
            OnFilesScreen();
            WaitForDownloads();
            // The click's condition is the viewer reaching SurfaceSearching. The null-conditional
            // covers the frames before any ArViewerManager exists.
            Click(Tile + "/m_BtnRunPresentation", () => ArViewerManager.Instance?.State == CalraToArState.SurfaceSearching);
        }

        static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        // A meeting uploaded to the server with the AR file among its presentations.
        static bool ShowsArFile(System.Text.Json.Nodes.JsonObject meeting) => Shows(meeting, 140);

        static GameObject Model => Find("AssetBundleHandler/CoffeeMachine(Clone)");

        /// <summary>
        /// First line of the object's tree dump. Tests read component values from it, such as the
        /// toggle's state or the lid's Open and Cups.
        /// </summary>
        static string Shown(string path) => UnityPlayerLoop.Tree(path).Split('\n')[0];

        // Scene "ArViewer" alone (its own components), handed a bundle file as the app's XR viewer hands it.
        static void StartViewer(string bundle, CalraToArState until = CalraToArState.SurfaceSearching)
        {
            // The connector and its data are created before Boot, so the data is already set when
            // the viewer's components start.
            new XrViewerConnector { Data = new XRViewerData { FilePath = bundle, AssetBundleName = "CoffeeMachine", AssetVersion = 1 } };
            Boot("AssetBundleHandler", "ARSession", "ArViewerManager", "ArFoundationController", "CalraTo.AR.UI.UIManager");
            // until lets a test stop at an earlier state. A missing bundle, for example, stays in
            // LoadingContent.
            Assert.True(Until(() => State == until, 10f));
        }

        // A surface found, then a tap on it (screen point; the camera at the origin looks along z).
        static void Place()
        {
            // Adds a 2×2 surface one unit below the camera and two ahead of it.
            ARDevice.AddSurface(new Vector3(0f, -1f, 2f), new Vector2(2f, 2f));
            Assert.True(Until(() => State == CalraToArState.ObjectPlacing, 5f));
            // Unity screen y counts up from the bottom. A tap at y 200 lies below the centre, so
            // its ray points down and reaches the surface.
            Input.Tap(new Vector2(960f, 200f));
            Assert.True(Until(() => State == CalraToArState.Presentation, 5f));
            UnityPlayerLoop.RunFrames(2); // the model's Start
        }

        [Fact]
        public void ArFileOpensTheArViewerWhichLoadsItsBundle()
        {
            OpenArFile();
            Assert.Equal("ArViewer", Scene);
            // The AR file's asset URL in store metadata names the bundle.
            Assert.Equal("ar/coffeemachine", StoreFile("Coffee Machine.ar").XRAssetController.MetaData.URL);
            // While the viewer searches, the scan screen is shown and the loading screen is
            // hidden.
            Assert.True(Active("UIManager/ScanScreen"));
            Assert.False(Find("UIManager/LoadingScreen").activeInHierarchy);
        }

        [Fact]
        public void LeavingRecordsThePresentationMeetingAndKeepsTheLightSetting()
        {
            OpenArFile();
            // The toggle starts off, as read from its tree line. One click enables the
            // LightEstimation component.
            Assert.Equal("off", Shown("ArViewerManager/m_ToggleLightEstimation").Split('"')[1]);
            Click("ArViewerManager/m_ToggleLightEstimation");
            Assert.True(Find("ArFoundationController/m_LightEstimation").GetComponent<LightEstimation>().enabled);

            Click("ArViewerManager/m_BtnExit");
            Assert.True(Until(() => Scene == "FilesScreen" && Find(Tile) != null, 5f));
            // After exit, the light-estimation setting is true, so the choice outlived the scene.
            Assert.True(Get<ISettingsController>().GetSetting("light-estimation").GetBool());
            // Closing the meeting puts it on the server. Single also requires exactly one meeting
            // that lists the AR file.
            Wait(Get<IMeetingsController>().CloseMeeting("AR demo"));
            Assert.Equal("AR demo", (string)m_Server.State.Meetings.Single(ShowsArFile)["Title"]);
        }

        [Fact]
        public void ForcedCloseEndsThePresentationMeetingAtTheForcedTime()
        {
            OpenArFile();

            // 61 minutes in the background (the setting's 60 by default).
            var forced = PausedFor(ArViewerManager.Instance, 61);
            // After the pause, the app lands on HomeScreen with the meeting on the server and no
            // AutoCloseMeetingHandler left.
            Assert.True(Until(() => Scene == "HomeScreen" && m_Server.State.Meetings.Any(ShowsArFile), 10f));
            Assert.Null(UnityEngine.Object.FindObjectOfType<AutoCloseMeetingHandler>());
            // The meeting's End must equal the forced time PausedFor returned. Both are compared
            // in whole Unix seconds.
            Assert.Equal(forced.ToUnixTimeSeconds(), DateTimeOffset.Parse((string)m_Server.State.Meetings.Single(ShowsArFile)["End"]).ToUnixTimeSeconds());
        }

        [Fact]
        public void SurfaceFoundAndTapPlacesTheModel()
        {
            StartViewer(s_Bundle);
            // Three frames without a surface leave the state at SurfaceSearching.
            UnityPlayerLoop.RunFrames(3);
            Assert.Equal(CalraToArState.SurfaceSearching, State);
            ARDevice.AddSurface(new Vector3(0f, -1f, 2f), new Vector2(2f, 2f));
            Assert.True(Until(() => State == CalraToArState.ObjectPlacing, 5f));
            Assert.True(Active("UIManager/ObjectPlaceScreen"));
            Assert.False(Find("UIManager/ScanScreen").activeInHierarchy);
            Input.Tap(new Vector2(960f, 1000f)); // above the horizon: no surface there
            UnityPlayerLoop.RunFrames(3);
            // The miss places nothing, so no model clone exists.
            Assert.Null(Model);

            Input.Tap(new Vector2(960f, 200f));
            Assert.True(Until(() => State == CalraToArState.Presentation, 5f));
            // The model keeps the surface's x of 0 and y of -1 but sits at z 2.75, which is 0.75
            // past the surface centre at z 2. It is turned 180 degrees about y. The position is
            // checked to within 1e-3 and the angle to one decimal place.
            Assert.Equal(new Vector3(0f, -1f, 2.75f), Model.transform.position, new ApproxVector());
            Assert.Equal(180f, Model.transform.rotation.eulerAngles.y, 1);
            Assert.True(Active("UIManager/MainScreen") && Active("UIManager/BtnMenu"));
            Assert.False(Find("UIManager/ObjectPlaceScreen").activeInHierarchy);
            // The info text shows the bundle's name and version.
            Assert.Equal("coffeemachine - ver. 1", Find("UIManager/TxtInfo").GetComponent<Text>().text);
        }

        [Fact]
        public void MissingBundleIsShownAsNotLoaded()
        {
            // The bundle path does not exist, so the viewer is waited for only until
            // LoadingContent. It stays there with the not-loaded window up and no loading screen.
            StartViewer(Path.Combine(m_Folder, "missing.unity3d"), CalraToArState.LoadingContent);
            Assert.True(Until(() => Active("UIManager/ContentNotLoadedWindow"), 5f));
            UnityPlayerLoop.RunFrames(3);
            Assert.Equal(CalraToArState.LoadingContent, State);
            Assert.False(Find("UIManager/LoadingScreen").activeInHierarchy);
        }

        [Fact]
        public void PlacedModelIsScaledRotatedAndMoved()
        {
            StartViewer(s_Bundle);
            Place();
            // Editing mode takes one scale-up and one rotate-right step. Here they give a scale of
            // 1.25 from 1 and a yaw of 195 from 180.
            Click("ArViewerManager/m_BtnScaleAndRotate");
            Assert.Equal(CalraToArState.PresentationEditing, State);
            Assert.True(Active("UIManager/ScaleAndRotateScreen"));
            Click("ArViewerManager/m_BtnScaleUp");
            Click("ArViewerManager/m_BtnRotateRight");
            Click("ArViewerManager/m_BtnDone");
            Assert.False(Find("UIManager/ScaleAndRotateScreen").activeInHierarchy);
            Assert.Equal(new Vector3(1.25f, 1.25f, 1.25f), Model.transform.localScale, new ApproxVector());
            Assert.Equal(195f, Model.transform.rotation.eulerAngles.y, 1);

            // Move returns to ObjectPlacing with the move screen up. A tap further right, at x
            // 1200, places the model again.
            Click("ArViewerManager/m_BtnMove");
            Assert.True(Active("UIManager/MoveScreen"));
            Assert.Equal(CalraToArState.ObjectPlacing, State);
            Input.Tap(new Vector2(1200f, 200f));
            Assert.True(Until(() => State == CalraToArState.Presentation, 5f));
            Assert.False(Find("UIManager/MoveScreen").activeInHierarchy);
            // Single checks that AssetBundleHandler still has one child. Scale and yaw are kept,
            // while x moves to about 0.71, within 0.01.
            Assert.Single(Find("AssetBundleHandler").transform.Cast<Transform>());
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
            // Each BtnNextCup click raises the lid's Cups by one, as read from its tree line.
            Click(model + "Buttons/BtnNextCup");
            Assert.Contains("Cups=1", Shown(model + "Lid"));
            Click(model + "Buttons/BtnNextCup");
            Assert.Contains("Cups=2", Shown(model + "Lid"));

            // BtnSteam and BtnSteamOnOff both toggle the Steam object: off, on, off, on, off.
            Assert.False(Find(model + "Steam").activeInHierarchy);
            Click(model + "Buttons/BtnSteam");
            Assert.True(Active(model + "Steam"));
            Click(model + "Buttons/BtnSteam");
            Assert.False(Find(model + "Steam").activeInHierarchy);
            Click(model + "Buttons/BtnSteamOnOff");
            Assert.True(Active(model + "Steam"));
            Click(model + "Buttons/BtnSteamOnOff");
            Assert.False(Find(model + "Steam").activeInHierarchy);

            // BtnRed sets the body's material to the one named Red.
            Click(model + "Buttons/BtnRed");
            Assert.Equal("Red", Find(model + "Body").GetComponent<MeshRenderer>().material.name);
        }

        [Fact]
        public void VideoInTheModelPlaysAndPauses()
        {
            StartViewer(s_Bundle);
            Place();
            // The model's Screen object holds a VideoPlayer that the model's Play and Pause
            // buttons drive.
            var video = Find("AssetBundleHandler/CoffeeMachine(Clone)/Screen").GetComponent<UnityEngine.Video.VideoPlayer>();
            Click("AssetBundleHandler/CoffeeMachine(Clone)/Buttons/BtnPlay");
            Assert.True(video.isPlaying);
            Click("AssetBundleHandler/CoffeeMachine(Clone)/Buttons/BtnPause");
            Assert.False(video.isPlaying);
        }

        [Fact]
        public void TextEntryWrittenIntoAPngIsReadBack()
        {
            // Writes a Comment text entry into a thumbnail PNG and saves it through FileTransport.
            Directory.CreateDirectory(m_Folder);
            var serializer = new BasicPngMetadataSerializer { PngData = File.ReadAllBytes(Path.Combine(ServerHost.DefaultDataFolder, "thumbnails", "Price List.pdf.png")), MetaName = "Comment", MetaData = "Shown at Acme" };
            serializer.Serialize();
            var transport = new FileTransport { FileName = Path.Combine(m_Folder, "comment.png") };
            transport.Save(serializer.PngData);

            // The entry is read back twice: by a fresh serializer over the loaded bytes, and by
            // ImageUtilities from the file path.
            var read = new BasicPngMetadataSerializer { PngData = transport.Load(), MetaName = "Comment" };
            read.Deserialize();
            Assert.Equal("Shown at Acme", read.MetaData);
            Assert.Equal("Shown at Acme", new CalraTo.XR.Utilities.ImageUtilities().GetMetadataFromImageForKey(transport.FileName, "Comment"));
            // The bytes must still decode as an image, 8 pixels wide.
            var texture = new Texture2D(2, 2);
            Assert.True(texture.LoadImage(transport.Load()));
            Assert.Equal(8, texture.width);
        }

        /// <summary>
        /// Vector comparer for Assert.Equal that counts vectors as equal when their distance is
        /// under the tolerance, 1e-3 by default. GetHashCode returns 0 for every vector, so hashing
        /// never separates vectors this comparer calls equal.
        /// </summary>
        class ApproxVector : IEqualityComparer<Vector3>
        {
            readonly float m_Tolerance;
            public ApproxVector(float tolerance = 1e-3f) { m_Tolerance = tolerance; }
            public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude < m_Tolerance;
            public int GetHashCode(Vector3 v) => 0;
        }
    }
}
