using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.App;
using CalraTo.DownloadManagement;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.LocalizationManagement;
using CalraTo.UserManagement;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraToServer;
using DependencyInjectionFramework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace CalraTo.Tests
{
    // The viewer's animations, toolboxes and input on the store's "Animation Tour.pptx", run from the app as the player does
    // (scene PresentationViewer with the gesture manager's swipe recognizer), against the server stand-in.
    [Collection("PlayerLoop")]
    public class AnimationTests : IDisposable
    {
        static readonly KeyValuePair<string, string[]>[] s_Scenes =
        {
            new KeyValuePair<string, string[]>("FilesScreen", new[] { "RenroRix" }),
            new KeyValuePair<string, string[]>("PresentationViewer", new[] { "ScreenFader", "FadeOutOnEnabled", "PresentationBehaviour", "PresentationInputSystem", "ToolBoxManager", "SlideAssetPoolingSystem", "PresentationConvertorView" }),
        };
        static readonly Dictionary<string, string[]> s_With = new Dictionary<string, string[]>
        {
            ["PresentationBehaviour/m_SlideCanvas"] = new[] { "CanvasScaler" },
            ["PresentationBehaviour/m_SlidePrefab"] = new[] { "Slide" },
            ["PresentationBehaviour/m_UIManager/m_ThumbnailsView/m_ThumbnailPrefab"] = new[] { "SlideThumbnailView", "RawImage" },
            ["SlideAssetPoolingSystem/m_ObjectPrefab"] = new[] { "RawImage", "InputToolBox", "BoxCollider" },
            ["PresentationInputSystem/m_GestureManager"] = new[] { "SwipeGestureRecognize" },
        };
        static readonly string[] s_Set =
        {
            "SlideAssetPoolingSystem/m_ObjectPrefab.DefaultToolBox=",
            "PresentationInputSystem/m_GestureManager.m_GestureRecognizers=PresentationInputSystem/m_GestureManager",
            "PresentationInputSystem/m_GestureManager.m_DeadZone=5",
        };
        const string Slides = "PresentationBehaviour/m_SlideParent/";

        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calrato-anim-" + Guid.NewGuid().ToString("N"));
        readonly ServerHost m_Server;

        public AnimationTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Folder);
            m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;
        }

        public void Dispose()
        {
            bool done = false;
            if (CalraToApp.Instance) CalraToApp.Instance.OnDestroyCompleted += () => done = true;
            UnityPlayerLoop.Shutdown();
            UnityPlayerLoop.RunUntil(() => done, 10f);
            foreach (var type in typeof(CalraToApp).Assembly.GetTypes())
                for (var t = type.BaseType; t != null; t = t.BaseType)
                    if (t.IsGenericType && !t.ContainsGenericParameters && t.GetGenericTypeDefinition() == typeof(Singleton<>))
                        foreach (var name in new[] { "isQuit", "instance" })
                            t.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, name == "isQuit" ? (object)false : null);
            Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(m_Folder, true);
        }

        static T Service<T>() => DependencyInjectionService.GetService<T>();
        static SlideManager SlideManager => Singleton<PresentationControlsBehaviour>.Instance.SlideManager;
        static GameObject Shape(int slide, string name) => UnityPlayerLoop.Find(Slides + "slide" + slide + "/" + name);

        // Signs in, lets the store download and runs the presentation from the file manager as its tile does.
        static void Run()
        {
            DependencyInjectionService.DestroyAllServices();
            UnityPlayerLoop.Boot(typeof(CalraToApp).Assembly, new[] { "CalraToApp", "RenroRix" }, s_Scenes, s_With, s_Set);
            Assert.True(UnityPlayerLoop.RunUntil(() => Service<ILocalizationController>()?.IsInitialized() == true, 10f));
            var login = Service<IUserManager>().LoginUserAsync("anna@calrato.example", "Anna-2026", false);
            Assert.True(UnityPlayerLoop.RunUntil(() => login.IsCompleted, 20f));
            var files = Service<ICalraToFileManager>();
            Assert.True(UnityPlayerLoop.RunUntil(() => files.RootFolder != null && !Service<IDownloadManager>().IsDownloading
                && files.GetAllFilesUnderFolder(files.RootFolder).All(x => x.Model.FileState.Value == FileStates.COMPLETED), 30f));
            files.Open(files.GetAllFilesUnderFolder(files.RootFolder).Single(x => x.Model.Name == "Animation Tour.pptx"));
            Assert.True(UnityPlayerLoop.RunUntil(() => UnityPlayerLoop.Find("PresentationBehaviour") != null && SlideManager?.ActualSlideID == 1
                && SlideManager.GetIsSlidePrepared(2) && !UnityPlayerLoop.Find("PresentationBehaviour/m_LoadingManager/m_UI").activeSelf, 30f));
            UnityPlayerLoop.RunFrames(5);
        }

        static void GoTo(int slide)
        {
            while (SlideManager.ActualSlideID != slide)
            {
                UnityPlayerLoop.Key(SlideManager.ActualSlideID < slide ? KeyCode.RightArrow : KeyCode.LeftArrow);
                int from = SlideManager.ActualSlideID;
                Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager.ActualSlideID != from && SlideManager.GetIsSlidePrepared(SlideManager.ActualSlideID), 10f));
            }
            UnityPlayerLoop.RunFrames(5);
        }

        struct State
        {
            public float Time, Rotation, Alpha, Cutoff;
            public Vector3 Position, Scale;
            public bool Active;
        }

        // Clicks the shape (the next step of the slide), then notes the shapes' states every frame for the given time.
        static Dictionary<string, List<State>> Click(int slide, string shape, float seconds, params string[] shapes)
        {
            Assert.True(UnityPlayerLoop.Click(Slides + "slide" + slide + "/" + shape));
            var states = shapes.ToDictionary(x => x, x => new List<State>());
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end)
            {
                UnityPlayerLoop.RunFrame();
                foreach (var name in shapes)
                {
                    var t = Shape(slide, name).transform;
                    var material = t.GetComponent<RawImage>().material;
                    states[name].Add(new State
                    {
                        Time = Time.time, Position = t.localPosition, Scale = t.localScale, Rotation = t.localRotation.eulerAngles.z,
                        Alpha = material.color.a, Cutoff = material.GetFloat("_Cutoff"), Active = t.gameObject.activeSelf
                    });
                }
            }
            return states;
        }

        // Time from the shape's first change to its last.
        static float Took(List<State> states)
        {
            bool Same(State a, State b) => a.Position == b.Position && a.Scale == b.Scale && Mathf.Abs(Turn(a.Rotation - b.Rotation)) < 0.01f
                && a.Alpha == b.Alpha && a.Cutoff == b.Cutoff && a.Active == b.Active;
            int first = states.FindIndex(s => !Same(s, states[0])), last = states.FindLastIndex(s => !Same(s, states[states.Count - 1]));
            return states[last + 1].Time - states[Math.Max(first - 1, 0)].Time;
        }

        // An angle as a turn from -180 to 180 degrees.
        static float Turn(float degrees) => ((degrees % 360) + 540) % 360 - 180;

        static void Near(float expected, float actual, float tolerance = 0.01f) => Assert.InRange(actual, expected - tolerance, expected + tolerance);

        [Fact]
        public void EachEffectPlaysFromItsSideAndEndsWhereItSays()
        {
            Run();
            var s = Click(1, "Heading", 1.6f, "FlyIn", "ZoomIn", "AscendIn");
            var fly = s["FlyIn"].First(x => x.Active);
            Assert.True(fly.Position.x < -300 && fly.Position.y == -120, "Fly from the left");
            Assert.Equal(new Vector3(40, -120, 0), s["FlyIn"].Last().Position);
            Near(0.5f, Took(s["FlyIn"]), 0.15f);
            Assert.True(s["ZoomIn"].First(x => x.Active).Scale.x < 0.2f);
            Assert.Equal(Vector3.one, s["ZoomIn"].Last().Scale);
            Near(0.8f, Took(s["ZoomIn"]), 0.15f);
            Assert.Equal(new Vector3(400, -120, 0), s["AscendIn"].Last().Position);
            Assert.Contains(s["AscendIn"], x => x.Active && x.Position.y < -120);

            s = Click(1, "Heading", 0.8f, "AppearIn", "FadeIn");
            Assert.True(s["AppearIn"][4].Active && s["AppearIn"].First(x => x.Active).Alpha == 1);
            Assert.True(s["FadeIn"].First(x => x.Active).Alpha < 0.2f);
            Assert.Equal(1, s["FadeIn"].Last().Alpha);

            s = Click(1, "Heading", 0.8f, "ScaleFadeIn", "TurnIn");
            Assert.True(s["ScaleFadeIn"].First(x => x.Active).Scale.x < 0.2f && s["ScaleFadeIn"].First(x => x.Active).Alpha < 0.2f);
            Assert.True(s["ScaleFadeIn"].Last().Scale == Vector3.one && s["ScaleFadeIn"].Last().Alpha == 1);
            Near(-90, Turn(s["TurnIn"].First(x => x.Active).Rotation), 15);
            Assert.Contains(s["TurnIn"], x => Turn(x.Rotation) > -60 && Turn(x.Rotation) < -10);
            Near(0, Turn(s["TurnIn"].Last().Rotation));

            var blends = new[] { "WipeIn", "WheelIn", "CircleIn", "SplitIn" };
            s = Click(1, "Heading", 0.8f, blends);
            foreach (var name in blends)
            {
                Assert.Equal("Galdevex/BlendingSprite", Shape(1, name).GetComponent<RawImage>().material.shader.name);
                Assert.True(Shape(1, name).GetComponent<RawImage>().material.HasProperty("_BlendTex"));
                Assert.True(s[name].First(x => x.Active).Cutoff > 1f && s[name].Last().Cutoff == 0, name);
            }

            s = Click(1, "Heading", 0.8f, "FlyDiagonal");
            var diagonal = s["FlyDiagonal"].First(x => x.Active).Position;
            Assert.True(diagonal.x > 500 && diagonal.y < -460, "Fly from the bottom right");
            Assert.Equal(new Vector3(400, -360, 0), s["FlyDiagonal"].Last().Position);

            GoTo(2);
            Assert.True(new[] { "Grow", "Spin", "Flash", "FlyOut", "FadeOut", "Path", "ZoomOut" }.All(x => Shape(2, x).activeSelf), "Shown till their effect");
            s = Click(2, "Heading", 2f, "Flash");
            Assert.True(s["Flash"].Max(x => x.Scale.x) > 1.05f && s["Flash"].Min(x => x.Alpha) < 0.6f, "Flash bulb");
            Assert.True(s["Flash"].Last().Scale == Vector3.one && s["Flash"].Last().Alpha == 1);

            s = Click(2, "Heading", 1f, "FlyOut", "FadeOut");
            Assert.True(s["FlyOut"].Max(x => x.Position.x) > 960 && !s["FlyOut"].Last().Active, "Fly out to the right");
            Assert.True(s["FadeOut"].Last().Alpha == 0 && !s["FadeOut"].Last().Active);

            s = Click(2, "Heading", 1.5f, "ZoomOut");
            Assert.True(s["ZoomOut"].Last().Scale == Vector3.zero && !s["ZoomOut"].Last().Active);
        }

        [Fact]
        public void MotionPathMovesTheShapeAlongItsCurve()
        {
            Run();
            GoTo(2);
            Click(2, "Heading", 2f);
            Click(2, "Heading", 1f);
            var path = Click(2, "Heading", 1f, "Path")["Path"];

            Near(424, path.Last().Position.x);
            Near(-240, path.Last().Position.y);
            Assert.True(path.Max(x => x.Position.y) > -180, "The curve goes up on its way");
            Assert.True(path.Zip(path.Skip(1), (a, b) => b.Position.x >= a.Position.x).All(x => x));
            Near(0.6f, Took(path), 0.15f);
        }

        [Fact]
        public void ScaleByAndRotateByEffectsGrowAndSpinTheShape()
        {
            Run();
            GoTo(2);
            var s = Click(2, "Heading", 1.2f, "Grow", "Spin");

            Assert.Equal(new Vector2(1.5f, 1.5f), (Vector2)s["Grow"].Last().Scale);
            Near(0.5f, Took(s["Grow"]), 0.15f);
            Assert.Contains(s["Spin"], x => Mathf.Abs(Turn(x.Rotation)) > 90);
            Near(0, Turn(s["Spin"].Last().Rotation));
            Near(0.8f, Took(s["Spin"]), 0.15f);
        }

        [Fact]
        public void AClickPlaysTheNextStepAndASecondClickCompletesIt()
        {
            Run();
            var s = Click(1, "Heading", 0.15f, "FlyIn", "ZoomIn", "AscendIn", "AppearIn");
            Assert.True(s["FlyIn"].Last().Active && s["ZoomIn"].Last().Active && !s["AscendIn"].Last().Active && !s["AppearIn"].Last().Active);
            Assert.True(s["FlyIn"].Last().Position.x < 30 && s["ZoomIn"].Last().Scale.x < 0.9f, "Still playing");

            s = Click(1, "Heading", 0.1f, "FlyIn", "ZoomIn", "AppearIn");
            Assert.Equal(new Vector3(40, -120, 0), s["FlyIn"].Last().Position);
            Assert.Equal(Vector3.one, s["ZoomIn"].Last().Scale);
            Assert.False(s["AppearIn"].Last().Active);
            Assert.True(UnityPlayerLoop.RunUntil(() => Shape(1, "AscendIn").transform.localPosition.y == -120, 2f), "After the previous");

            s = Click(1, "Heading", 0.2f, "AppearIn");
            Assert.True(s["AppearIn"].Last().Active);
        }

        [Fact]
        public void AfterPreviousWaitsForTheLongestWithPreviousAndTheTimelineEndsAtItsLast()
        {
            Run();
            GoTo(2);
            var timeline = SlideManager.GetActualSlide().AnimationsTimeline;
            bool completed = false;
            timeline.OnAllAnimationsCompleted += (sender, e) => completed = true;

            var s = Click(2, "Heading", 2f, "Grow", "Spin", "Flash");
            float spinEnd = s["Spin"][s["Spin"].FindLastIndex(x => x.Rotation != s["Spin"].Last().Rotation) + 1].Time;
            float flashStart = s["Flash"].First(x => x.Scale != Vector3.one).Time;
            Assert.True(flashStart >= spinEnd && flashStart > s["Grow"].First(x => x.Scale == s["Grow"].Last().Scale).Time);

            Click(2, "Heading", 1f);
            Assert.False(completed);
            Click(2, "Heading", 1.5f);
            Assert.True(completed && timeline.AreObjectEffectsDone);
            var path = Shape(2, "Path").transform.localPosition;
            Click(2, "Heading", 0.5f);
            Assert.Equal(path, Shape(2, "Path").transform.localPosition);
        }

        [Fact]
        public void LinksGoToTheirSlideOrOpenTheirAddress()
        {
            Run();
            GoTo(3);
            var logged = new List<string>();
            Application.LogCallback log = (text, stack, type) => logged.Add(text);
            Application.logMessageReceived += log;
            try
            {
                Assert.True(UnityPlayerLoop.Click(Slides + "slide3/Website"));
                UnityPlayerLoop.RunFrames(5);
            }
            finally { Application.logMessageReceived -= log; }
            Assert.Contains("Application.OpenURL: https://www.calrato.example/pricing", logged);

            Assert.True(UnityPlayerLoop.Click(Slides + "slide3/BackToStart"));
            Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager.ActualSlideID == 1, 5f));
        }

        class RecordingToolBox : ToolBox
        {
            public readonly List<string> Events = new List<string>();
            public override void Hover(bool isOver) => Events.Add("Hover " + isOver);
            public override void Press(bool isDown) => Events.Add("Press " + isDown);
            public override void Click(bool autoClick) => Events.Add("Click");
            public override void Drag(Vector2 delta) => Events.Add("Drag " + delta.y);
            public override void Key(KeyCode key) => Events.Add("Key " + key);
        }

        [Fact]
        public void AShapesToolboxRoutesItsInputAndALockedShapeKeepsItsOwn()
        {
            Run();
            GoTo(3);
            GoTo(1);
            GoTo(3);
            Click(3, "Locked", 0.3f);
            Assert.False(Shape(3, "Note").activeSelf);
            Click(3, "Heading", 1.5f);
            Assert.True(Shape(3, "Note").activeSelf);

            var toolbox = ToolBoxManager.Instance.AddToolBox<RecordingToolBox>();
            ToolBoxManager.Instance.Set<RecordingToolBox>();
            Assert.True(UnityPlayerLoop.Hover(Slides + "slide3/Website"));
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide3/Heading", 0, -10));
            UnityPlayerLoop.RunFrames(10);
            UnityPlayerLoop.Key(KeyCode.A);
            UnityPlayerLoop.RunFrames(3);
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide3/Locked", 0, -10));
            UnityPlayerLoop.RunFrames(10);

            Assert.Equal(new[] { "Hover False", "Hover True", "Hover False", "Hover True", "Press True", "Drag -2", "Drag -2", "Drag -2", "Drag -2", "Drag -2",
                "Press False", "Click", "Key A", "Hover False" }, toolbox.Events);
        }

        [Fact]
        public void ASwipeMovesBetweenSlidesWhereTheSlideCanBeSwiped()
        {
            Run();
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide1/Heading", -300, 0));
            Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager.ActualSlideID == 2, 5f));
            UnityPlayerLoop.RunFrames(10);
            Assert.False(Shape(1, "FlyIn").activeSelf);

            SlideManager.SetCanSwipe(2, false);
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide2/Heading", 300, 0));
            UnityPlayerLoop.RunFrames(20);
            Assert.Equal(2, SlideManager.ActualSlideID);

            SlideManager.SetCanSwipe(2, true);
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide2/Heading", 300, 0));
            Assert.True(UnityPlayerLoop.RunUntil(() => SlideManager.ActualSlideID == 1, 5f));
        }

        [Fact]
        public void AMediaShapePlaysItsVideo()
        {
            Run();
            GoTo(3);
            Click(3, "Heading", 1f);

            var video = Shape(3, "Video");
            var player = video.GetComponent<VideoPlayer>();
            Assert.True(player.isPlaying);
            Assert.Equal(Path.Combine(CalraTo.Shared.Common.CurrentPresentationPath, "Media", "intro.mp4"), player.url);
            Assert.Same(player.targetTexture, video.GetComponent<RawImage>().texture);
        }

        [Fact]
        public void EasingFollowsTheEffectsTiming()
        {
            Run();
            var fly = Shape(1, "FlyIn").GetComponent<BehaviourFly>();
            Assert.Equal((EasingTypeEnum.Quad, EasingModeEnum.Out), (fly.EasingType, fly.EasingMode));
            var grow = Shape(2, "Grow").GetComponent<BehaviourGrowShrink>();
            Assert.Equal((EasingTypeEnum.Quad, EasingModeEnum.InOut), (grow.EasingType, grow.EasingMode));
            Assert.Equal(EasingTypeEnum.Linear, Shape(2, "Spin").GetComponent<BehaviourSpin>().EasingType);
            var bounce = Shape(2, "FlyOut").GetComponent<BehaviourFly>();
            Assert.Equal((EasingTypeEnum.Elastic, EasingModeEnum.Out), (bounce.EasingType, bounce.EasingMode));
            Near(0.9f, ((ElasticEase)bounce.GetEasingFunctions().Single()).Intensity);

            foreach (EasingTypeEnum type in Enum.GetValues(typeof(EasingTypeEnum)))
                foreach (var mode in new[] { EasingModeEnum.In, EasingModeEnum.Out, EasingModeEnum.InOut })
                {
                    var ease = EasingFunctionFactory.GetEasingFunction(type, mode);
                    Near(10, ease.Ease(0, 10, 20, 2), 0.05f);
                    Near(30, ease.Ease(2, 10, 20, 2), 0.05f);
                    if (type == EasingTypeEnum.Linear || type == EasingTypeEnum.Elastic || type == EasingTypeEnum.Back) continue;
                    float quarter = ease.Ease(0.5f, 10, 20, 2);
                    Assert.True(mode == EasingModeEnum.Out ? quarter > 15 : quarter < 15, $"{type} {mode}");
                    Near(20, ease.Ease(1, 10, 20, 2), mode == EasingModeEnum.InOut ? 0.05f : 10);
                }
        }
    }
}
