/*
 * Drives the presentation viewer frame by frame to check its animation effects, easing, links,
 * toolboxes, swipes and video on one presentation. Each test starts with Run, which signs in,
 * waits for the downloads, opens the presentation through the file manager and shows its first
 * slide. Click then plays the next step of a slide and records a State for chosen shapes on every
 * frame, and Same and Took turn those records into checks on start, end and duration. Navigation,
 * waiting and object lookup come from the base-class helpers (GoTo, Until, Find, Slides and
 * others).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace CalraTo.Tests
{
    // The viewer's animations, toolboxes and input on the store's "Animation Tour.pptx", run from the app as the player does
    // (scene PresentationViewer with the gesture manager's swipe recognizer), against the server stand-in.
    [Collection("PlayerLoop")]
    public class AnimationTests : LocalDataServices
    {
        public AnimationTests() : base(true) { }

        /// <summary>
        /// Finds a shape by its path under the slides root; for example, Shape(2, "Spin") looks up
        /// Slides + "slide2/Spin".
        /// </summary>
        static GameObject Shape(int slide, string name) => Find(Slides + "slide" + slide + "/" + name);

        // Signed in (the given roots and arguments added), on the files screen, the presentation run from the file manager as its tile does once the store is downloaded.
        static void Run(params string[] args)
        {
            OnFilesScreen(args);
            WaitForDownloads();
            Get<ICalraToFileManager>().Open(StoreFile("Animation Tour.pptx"));
            FirstSlide();
        }

        /// <summary>
        /// One frame's snapshot of a shape. Rotation is the z Euler angle in degrees, in the range
        /// 0 to 360, and Cutoff is the material's _Cutoff value, which the blend effects lower to
        /// 0.
        /// </summary>
        struct State
        {
            public float Time, Rotation, Alpha, Cutoff;
            public Vector3 Position, Scale;
            public bool Active;
        }

        // Clicks the shape (the next step of the slide), then notes the shapes' states every frame for the given time and
        // till they have stayed still for a while.
        static Dictionary<string, List<State>> Click(int slide, string shape, float seconds, params string[] shapes)
        {
            // The click must hit the shape, or the test fails at once, before any frame runs.
            Assert.True(UnityPlayerLoop.Click(Slides + "slide" + slide + "/" + shape));
            var states = shapes.ToDictionary(x => x, x => new List<State>());
            // changed starts at end, so recording always goes at least 0.3 s past the given time.
            // It keeps going while any shape changed within the last 0.3 s, but stops 5 s after
            // end at the latest. For seconds = 1.2, that is between about 1.5 s and 6.2 s of
            // frames.
            float end = Time.realtimeSinceStartup + seconds, changed = end;
            while (Time.realtimeSinceStartup < end || (Time.realtimeSinceStartup < changed + 0.3f && Time.realtimeSinceStartup < end + 5))
            {
                UnityPlayerLoop.RunFrame();
                foreach (var name in shapes)
                {
                    var t = Shape(slide, name).transform;
                    var material = t.GetComponent<RawImage>().material;
                    var state = new State
                    {
                        Time = Time.time, Position = t.localPosition, Scale = t.localScale, Rotation = t.localRotation.eulerAngles.z,
                        Alpha = material.color.a, Cutoff = material.GetFloat("_Cutoff"), Active = t.gameObject.activeSelf
                    };
                    // The first sample has nothing to compare with. After it, any difference from
                    // the previous frame restarts the 0.3 s settle window, measured in real time.
                    if (states[name].Count > 0 && !Same(state, states[name].Last())) changed = Time.realtimeSinceStartup;
                    states[name].Add(state);
                }
            }
            return states;
        }

        /// <summary>
        /// Every field is compared exactly except rotation, which is compared by its shortest turn.
        /// So 359.995 and 0 count as the same: Turn(-359.995) gives 0.005.
        /// </summary>
        static bool Same(State a, State b) => a.Position == b.Position && a.Scale == b.Scale && Mathf.Abs(Turn(a.Rotation - b.Rotation)) < 0.01f
            && a.Alpha == b.Alpha && a.Cutoff == b.Cutoff && a.Active == b.Active;

        // Time from the shape's first change to its last.
        static float Took(List<State> states)
        {
            // first is the first sample that differs from the start, and last is the last sample
            // that differs from the end. For values A, A, B, C at times 0, 0.1, 0.2, 0.3, first =
            // 2 and last = 2, so the result is 0.3 - 0.1 = 0.2. A shape that never changes gives
            // -1 for both, so the result is states[0].Time - states[0].Time = 0.
            int first = states.FindIndex(s => !Same(s, states[0])), last = states.FindLastIndex(s => !Same(s, states[states.Count - 1]));
            // last + 1 always lies inside the list, because the final sample equals itself.
            return states[last + 1].Time - states[Math.Max(first - 1, 0)].Time;
        }

        // An angle as a turn from -180 to 180 degrees.
        static float Turn(float degrees) => ((degrees % 360) + 540) % 360 - 180;

        /// <summary>
        /// Both ends of the range are inclusive.
        /// </summary>
        static void Near(float expected, float actual, float tolerance = 0.01f) => Assert.InRange(actual, expected - tolerance, expected + tolerance);

        [Fact]
        public void EachEffectPlaysFromItsSideAndEndsWhereItSays()
        {
            Run();
            var s = Click(1, "Heading", 2.2f, "FlyIn", "ZoomIn", "AscendIn");
            // The first active frame shows where the effect starts. Fly In must start off to the
            // left, at the height it ends at.
            var fly = s["FlyIn"].First(x => x.Active);
            Assert.True(fly.Position.x < -300 && fly.Position.y == -120, "Fly from the left");
            Assert.Equal(new Vector3(40, -120, 0), s["FlyIn"].Last().Position);
            // Took measures from the first move to the settled end, so the tolerance of 0.25 s
            // allows for frame steps and the settle window.
            Near(0.5f, Took(s["FlyIn"]), 0.25f);
            Assert.True(s["ZoomIn"].First(x => x.Active).Scale.x < 0.2f);
            Assert.Equal(Vector3.one, s["ZoomIn"].Last().Scale);
            Near(1.5f, Took(s["ZoomIn"]), 0.25f);
            Assert.Equal(new Vector3(400, -120, 0), s["AscendIn"].Last().Position);
            Assert.Contains(s["AscendIn"], x => x.Active && x.Position.y < -120);

            s = Click(1, "Heading", 1.2f, "AppearIn", "FadeIn");
            // The fifth recorded frame is already shown, and its first shown frame is fully
            // opaque: the shape appears with no fade.
            Assert.True(s["AppearIn"][4].Active && s["AppearIn"].First(x => x.Active).Alpha == 1);
            Assert.True(s["FadeIn"].First(x => x.Active).Alpha < 0.2f);
            Assert.Equal(1, s["FadeIn"].Last().Alpha);

            s = Click(1, "Heading", 1.2f, "ScaleFadeIn", "TurnIn");
            Assert.True(s["ScaleFadeIn"].First(x => x.Active).Scale.x < 0.2f && s["ScaleFadeIn"].First(x => x.Active).Alpha < 0.2f);
            Assert.True(s["ScaleFadeIn"].Last().Scale == Vector3.one && s["ScaleFadeIn"].Last().Alpha == 1);
            // Turn In starts about a quarter turn back (an Euler angle near 270 gives Turn = -90),
            // passes through in-between angles, and ends upright.
            Near(-90, Turn(s["TurnIn"].First(x => x.Active).Rotation), 15);
            Assert.Contains(s["TurnIn"], x => Turn(x.Rotation) > -60 && Turn(x.Rotation) < -10);
            Near(0, Turn(s["TurnIn"].Last().Rotation));

            var blends = new[] { "WipeIn", "WheelIn", "CircleIn", "SplitIn" };
            s = Click(1, "Heading", 1.2f, blends);
            foreach (var name in blends)
            {
                Assert.Equal("Galdevex/BlendingSprite", Shape(1, name).GetComponent<RawImage>().material.shader.name);
                Assert.True(Shape(1, name).GetComponent<RawImage>().material.HasProperty("_BlendTex"));
                // Each blend shape uses the blending shader with a second texture. Its cutoff
                // starts above 1 and ends at 0.
                Assert.True(s[name].First(x => x.Active).Cutoff > 1f && s[name].Last().Cutoff == 0, name);
            }

            s = Click(1, "Heading", 1.2f, "FlyDiagonal");
            var diagonal = s["FlyDiagonal"].First(x => x.Active).Position;
            Assert.True(diagonal.x > 500 && diagonal.y < -460, "Fly from the bottom right");
            Assert.Equal(new Vector3(400, -360, 0), s["FlyDiagonal"].Last().Position);

            GoTo(2);
            // Slide 2's shapes are visible before their step plays, since its effects are emphasis
            // and exit effects.
            Assert.True(new[] { "Grow", "Spin", "Flash", "FlyOut", "FadeOut", "Path", "ZoomOut" }.All(x => Shape(2, x).activeSelf), "Shown till their effect");
            s = Click(2, "Heading", 2.5f, "Flash");
            // A flash bulb briefly grows above 5% and fades below 0.6 alpha, then returns to scale
            // 1 and full opacity.
            Assert.True(s["Flash"].Max(x => x.Scale.x) > 1.05f && s["Flash"].Min(x => x.Alpha) < 0.6f, "Flash bulb");
            Assert.True(s["Flash"].Last().Scale == Vector3.one && s["Flash"].Last().Alpha == 1);
            Assert.All(Shape(2, "Flash").GetComponent<BehaviourFlashBulb>().GetEasingFunctions(), x => Assert.Equal(EasingModeEnum.Out, x.EasingMode));

            s = Click(2, "Heading", 1.5f, "FlyOut", "FadeOut");
            // The shape flies past x = 960 and ends hidden.
            Assert.True(s["FlyOut"].Max(x => x.Position.x) > 960 && !s["FlyOut"].Last().Active, "Fly out to the right");
            Assert.True(s["FadeOut"].Last().Alpha == 0 && !s["FadeOut"].Last().Active);

            s = Click(2, "Heading", 2.5f, "ZoomOut");
            Assert.True(s["ZoomOut"].Last().Scale == Vector3.zero && !s["ZoomOut"].Last().Active);
        }

        [Fact]
        public void MotionPathMovesTheShapeAlongItsCurve()
        {
            Run();
            GoTo(2);
            // These two clicks play slide 2's first two steps (Grow, Spin and Flash, then Fly Out
            // and Fade Out), so the third click reaches the motion path.
            Click(2, "Heading", 2.5f);
            Click(2, "Heading", 1.5f);
            var path = Click(2, "Heading", 1.5f, "Path")["Path"];

            Near(424, path.Last().Position.x);
            Near(-240, path.Last().Position.y);
            Assert.True(path.Max(x => x.Position.y) > -180, "The curve goes up on its way");
            // Every consecutive pair of frames is checked, so x never moves back along the curve.
            Assert.True(path.Zip(path.Skip(1), (a, b) => b.Position.x >= a.Position.x).All(x => x));
            Near(0.6f, Took(path), 0.25f);
        }

        [Fact]
        public void ScaleByAndRotateByEffectsGrowAndSpinTheShape()
        {
            Run();
            GoTo(2);
            var s = Click(2, "Heading", 1.6f, "Grow", "Spin");

            // The cast to Vector2 drops z, so only the x and y scale are checked.
            Assert.Equal(new Vector2(1.5f, 1.5f), (Vector2)s["Grow"].Last().Scale);
            Near(0.5f, Took(s["Grow"]), 0.25f);
            Assert.Contains(s["Spin"], x => Mathf.Abs(Turn(x.Rotation)) > 90);
            Near(0, Turn(s["Spin"].Last().Rotation));
            Near(0.8f, Took(s["Spin"]), 0.25f);
        }

        [Fact]
        public void AClickPlaysTheNextStepAndASecondClickCompletesIt()
        {
            Run();
            GameObject fly = Shape(1, "FlyIn"), zoom = Shape(1, "ZoomIn"), ascend = Shape(1, "AscendIn"), appear = Shape(1, "AppearIn");
            Assert.True(UnityPlayerLoop.Click(Slides + "slide1/Heading"));
            // The first step starts once Fly In shows.
            Assert.True(Until(() => fly.activeSelf, 5f));
            float started = Time.time;
            // Zoom In runs with Fly In, while Ascend In and Appear In are still hidden.
            Assert.True(zoom.activeSelf && !ascend.activeSelf && !appear.activeSelf, "With the previous, together");

            Assert.True(UnityPlayerLoop.Click(Slides + "slide1/Heading"));
            // A second click during the step must finish it within a few frames: Fly In is at its
            // end position and Zoom In at full size.
            UnityPlayerLoop.RunFrames(4);
            Assert.True(Time.time - started < 1.5f, "Completed before its end");
            Assert.Equal(new Vector3(40, -120, 0), fly.transform.localPosition);
            Assert.Equal(Vector3.one, zoom.transform.localScale);
            // Completing the step must not start the next clicked step.
            Assert.False(appear.activeSelf);
            // Ascend In is set after the previous effect, so it plays on its own after the
            // completed effects, without another click.
            Assert.True(Until(() => ascend.activeSelf && ascend.transform.localPosition.y == -120, 5f), "After the previous");

            Assert.True(UnityPlayerLoop.Click(Slides + "slide1/Heading"));
            Assert.True(Until(() => appear.activeSelf, 5f));
        }

        [Fact]
        public void AfterPreviousWaitsForTheLongestWithPreviousAndTheTimelineEndsAtItsLast()
        {
            Run();
            GoTo(2);
            var timeline = SlideManager.GetActualSlide().AnimationsTimeline;
            bool completed = false;
            // The handler only sets a flag, so the test can check when the timeline reports that
            // it has finished.
            timeline.OnAllAnimationsCompleted += (sender, e) => completed = true;

            var s = Click(2, "Heading", 2.5f, "Grow", "Spin", "Flash");
            // spinEnd is the time of the first frame at which the spin has reached its final
            // rotation.
            float spinEnd = s["Spin"][s["Spin"].FindLastIndex(x => x.Rotation != s["Spin"].Last().Rotation) + 1].Time;
            float flashStart = s["Flash"].First(x => x.Scale != Vector3.one).Time;
            // The flash step waits for the longer spin, not only for the grow that ends first.
            Assert.True(flashStart >= spinEnd && flashStart > s["Grow"].First(x => x.Scale == s["Grow"].Last().Scale).Time);

            Click(2, "Heading", 1.5f);
            // After the fly and fade step the path step is still left, so the timeline has not
            // finished.
            Assert.False(completed);
            Click(2, "Heading", 2.5f);
            Assert.True(completed && timeline.AreObjectEffectsDone);
            var path = Shape(2, "Path").transform.localPosition;
            // A click after the last step must leave the shapes where they stand.
            Click(2, "Heading", 0.5f);
            Assert.Equal(path, Shape(2, "Path").transform.localPosition);
        }

        // Stopped while the flash waits for the spin before it (as a slide let go is), the timeline stays at the flash.
        [Fact]
        public void StoppingTheAnimationsLeavesTheStepThatWaitsForThePrevious()
        {
            Run();
            GoTo(2);
            var timeline = SlideManager.GetActualSlide().AnimationsTimeline;
            Assert.True(UnityPlayerLoop.Click(Slides + "slide2/Heading"));
            // The wait ends while the spin is running, before the flash that waits on it has
            // started.
            Assert.True(Until(() => Shape(2, "Spin").transform.localRotation.eulerAngles.z != 0, 5f));
            // Index is the timeline's current step at that moment.
            int flash = timeline.Animations.Index;

            timeline.StopAnimations();
            Assert.Equal(flash, timeline.Animations.Index);
        }

        [Fact]
        public void LinksGoToTheirSlideOrOpenTheirAddress()
        {
            Run();
            GoTo(3);
            // opened is a file path; each address opened through the operating system is written
            // there as a line.
            string opened = OsOpener();
            Assert.True(UnityPlayerLoop.Click(Slides + "slide3/Website"));
            // Opening may happen a frame or more after the click, so the test waits for the note.
            Assert.True(Until(() => OpenerNoted(opened)));
            Assert.Equal(new[] { "https://www.calrato.example/pricing" }, File.ReadAllLines(opened));

            Assert.True(UnityPlayerLoop.Click(Slides + "slide3/BackToStart"));
            Assert.True(Until(() => SlideManager.ActualSlideID == 1, 5f));
        }

        [Fact]
        public void ALinkActsOnTheTriggerItIsSetFor()
        {
            string opened = OsOpener();
            // The arguments given to Run set the link behaviour's trigger to OnStart and give it
            // an address.
            Run("BehaviourGoToURL", "--set", "BehaviourGoToURL._trigger=OnStart", "--set", "BehaviourGoToURL.URL=https://www.calrato.example/start");
            // No wait is needed here: the address is already noted when Run returns, because the
            // link fired at its start.
            Assert.True(OpenerNoted(opened), "A link set to start opens its address at its start");

            GoTo(3);
            // The trigger is changed on the running component, and the next press follows it.
            Shape(3, "BackToStart").GetComponent<BehaviourGoToSlide>().Trigger = Triggers.OnPress;
            Assert.True(UnityPlayerLoop.Click(Slides + "slide3/BackToStart"));
            Assert.True(Until(() => SlideManager.ActualSlideID == 1, 5f), "A link set to a press goes to its slide on the press");
        }

        /// <summary>
        /// Records each input call as text, so the order of the calls can be compared in one
        /// assertion.
        /// </summary>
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
            // A click on the locked shape leaves Note hidden, while a click on Heading plays the
            // step that shows it.
            Click(3, "Locked", 0.3f);
            Assert.False(Shape(3, "Note").activeSelf);
            Click(3, "Heading", 1.5f);
            Assert.True(Shape(3, "Note").activeSelf);

            // The recording toolbox is added and made current, so the hover, drag and key inputs
            // that follow reach it.
            var toolbox = ToolBoxManager.Instance.AddToolBox<RecordingToolBox>();
            ToolBoxManager.Instance.Set<RecordingToolBox>();
            Assert.True(UnityPlayerLoop.Hover(Slides + "slide3/Website"));
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide3/Heading", 0, -10));
            UnityPlayerLoop.RunFrames(10);
            UnityPlayerLoop.Key(KeyCode.A);
            UnityPlayerLoop.RunFrames(3);
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide3/Locked", 0, -10));
            UnityPlayerLoop.RunFrames(10);

            // The drag of -10 arrives as five moves of -2, between Press True and Press False,
            // followed by Click. The drag on the locked shape adds only the final Hover False, so
            // its press and drag events never reach the toolbox.
            Assert.Equal(new[] { "Hover False", "Hover True", "Hover False", "Hover True", "Press True", "Drag -2", "Drag -2", "Drag -2", "Drag -2", "Drag -2",
                "Press False", "Click", "Key A", "Hover False" }, toolbox.Events);
        }

        [Fact]
        public void ASwipeMovesBetweenSlidesWhereTheSlideCanBeSwiped()
        {
            Run();
            // A leftward drag of 300 swipes on to the next slide.
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide1/Heading", -300, 0));
            Assert.True(Until(() => SlideManager.ActualSlideID == 2, 5f));
            UnityPlayerLoop.RunFrames(10);
            // The shapes of a slide that has been left are hidden again.
            Assert.False(Shape(1, "FlyIn").activeSelf);

            // With swiping turned off for slide 2, a rightward drag leaves the slide where it is.
            SlideManager.SetCanSwipe(2, false);
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide2/Heading", 300, 0));
            UnityPlayerLoop.RunFrames(20);
            Assert.Equal(2, SlideManager.ActualSlideID);

            SlideManager.SetCanSwipe(2, true);
            Assert.True(UnityPlayerLoop.Drag(Slides + "slide2/Heading", 300, 0));
            Assert.True(Until(() => SlideManager.ActualSlideID == 1, 5f));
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
            // The video's url is built from the current presentation's folder, its Media subfolder
            // and the file name.
            Assert.Equal(Path.Combine(CalraTo.Shared.Common.CurrentPresentationPath, "Media", "intro.mp4"), player.url);
            // The player draws into the same texture that the shape's image shows.
            Assert.Same(player.targetTexture, video.GetComponent<RawImage>().texture);
        }

        [Fact]
        public void APausedVideoResumesWhereItStoodAndItsPictureGoesWithItsSlide()
        {
            Run();
            GoTo(3);
            // This is the texture the shape shows before its step plays.
            var shown = Shape(3, "Video").GetComponent<VideoPlayer>().targetTexture;
            Click(3, "Heading", 1f);
            var player = Shape(3, "Video").GetComponent<VideoPlayer>();
            var picture = player.targetTexture;
            // A Unity Object tests false once it is null or destroyed, so the earlier texture is
            // gone once the step plays.
            Assert.False(shown);

            // A click on the video pauses it; the test waits until the player stops playing.
            Click(Slides + "slide3/Video", () => !player.isPlaying);
            double at = player.time;
            Assert.True(at > 0.5, $"paused at {at}");
            // While paused, the player's time stands still over these frames.
            UnityPlayerLoop.RunFrames(30);
            Click(Slides + "slide3/Video", () => player.isPlaying);
            // After the second click the video resumes from where it paused, within half a second.
            Assert.InRange(player.time, at, at + 0.5);

            GoTo(2);
            // Leaving the slide destroys the picture texture that the video drew into.
            Assert.False(picture);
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
            // The elastic easing of Fly Out carries an intensity of 0.9.
            Near(0.9f, ((ElasticEase)bounce.GetEasingFunctions().Single()).Intensity);

            foreach (EasingTypeEnum type in Enum.GetValues(typeof(EasingTypeEnum)))
                foreach (var mode in new[] { EasingModeEnum.In, EasingModeEnum.Out, EasingModeEnum.InOut })
                {
                    var ease = EasingFunctionFactory.GetEasingFunction(type, mode);
                    // From these checks, Ease takes the elapsed time, the start value, the change
                    // and the duration. So every easing must give 10 at time 0 and 10 + 20 = 30 at
                    // time 2.
                    Near(10, ease.Ease(0, 10, 20, 2), 0.05f);
                    Near(30, ease.Ease(2, 10, 20, 2), 0.05f);
                    // Linear has no curve to test here, and Elastic and Back overshoot, so the
                    // quarter check below does not hold for them.
                    if (type == EasingTypeEnum.Linear || type == EasingTypeEnum.Elastic || type == EasingTypeEnum.Back) continue;
                    float quarter = ease.Ease(0.5f, 10, 20, 2);
                    // At a quarter of the duration a linear ease would give 15. An In curve must
                    // lag behind that and an Out curve must lead it; InOut starts slowly, so it
                    // lags too.
                    Assert.True(mode == EasingModeEnum.Out ? quarter > 15 : quarter < 15, $"{type} {mode}");
                    // At the midpoint a symmetric InOut curve must be within 0.05 of 20, while In
                    // and Out need only be within 10.
                    Near(20, ease.Ease(1, 10, 20, 2), mode == EasingModeEnum.InOut ? 0.05f : 10);
                }
        }
    }
}
