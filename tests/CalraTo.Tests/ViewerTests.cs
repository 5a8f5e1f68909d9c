/*
 * Drives the presentation viewer through the player loop and checks the scene graph, SlideManager,
 * the meeting statistics and the server state. Each test starts with InSales, which waits until
 * both Sales presentations are downloaded, then uses Run to open one from its tile. Shown, Key and
 * Prepared wrap waits, key presses and preparation checks on the running viewer. Several tests
 * change the downloaded files on disk between InSales and Run, so the viewer reads the changed
 * copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.Data;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.MeetingsManagement;
using CalraTo.SettingsManagement;
using CalraTo.Shared;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests
{
    // The viewer run from the files screen as the player shows it (a presentation tile's run button), signed in against the
    // server stand-in; scene "PresentationViewer" and its prefabs as the README's player command line gives them.
    [Collection("PlayerLoop")]
    public class ViewerTests : LocalDataServices
    {
        /// <summary>
        /// This is the path prefix for the viewer's UI manager children, joined with names such as
        /// m_ThumbnailsButton or m_CloseButton.
        /// </summary>
        const string UI = "PresentationBehaviour/m_UIManager/";

        /// <summary>
        /// Every test here passes true to LocalDataServices, while VersionGateTests uses its
        /// parameterless constructor.
        /// </summary>
        public ViewerTests() : base(true) { }

        // Signed in, on the files screen, the Sales folder opened once its presentations are downloaded.
        static void InSales()
        {
            OnFilesScreen();
            // The folder tile's button has the same name as a presentation tile's run button, and
            // here it opens the Sales folder.
            Click(Grid + "Sales/m_BtnRunPresentation");
            // The wait requires both store files to be COMPLETED, because later tests run or edit
            // either presentation; 60 is the longest limit used in this class.
            Assert.True(Until(() => Find(Grid + "Viewer Tour.pptx") != null
                && new[] { "Viewer Tour.pptx", "Product Overview.pptx" }.All(x => StoreFile(x).Model.FileState.Value == FileStates.COMPLETED), 60f));
        }

        // Runs the presentation from its tile and waits for the viewer to show its first slide.
        static void Run(string name)
        {
            Click(Grid + name + "/m_BtnRunPresentation");
            // Tests that check slide 1 right after Run depend on this wait for the first slide.
            FirstSlide();
        }

        static void Shown(int slide) => Assert.True(Until(() => SlideManager.ActualSlideID == slide, 10f));

        static void Key(KeyCode key)
        {
            UnityPlayerLoop.Key(key);
            // The three extra frames let the key press be handled before the next assertion reads
            // the slide state.
            UnityPlayerLoop.RunFrames(3);
        }

        static bool Prepared(int slide) => SlideManager.GetIsSlidePrepared(slide);

        [Fact]
        public void PresentationRunFromItsTileShowsItsFirstSlidePlacedFromTheAtlases()
        {
            InSales();
            Run("Viewer Tour.pptx");

            var slide = Find(Slides + "slide1");
            Assert.True(slide.activeInHierarchy);
            var background = Find(Slides + "slide1/Background").GetComponent<RawImage>();
            // The background is read from a 1024 by 2048 atlas texture rather than its own image.
            Assert.Equal((1024, 2048), (background.mainTexture.width, background.mainTexture.height));
            // The uvRect selects a 960 by 540 region: 960/1024 = 0.9375 of the width and 540/2048
            // ≈ 0.264 of the height, with y set to the negative of that height.
            Assert.Equal((0f, -540f / 2048, 960f / 1024, 540f / 2048), (background.uvRect.x, background.uvRect.y, background.uvRect.width, background.uvRect.height));
            var title = Find(Slides + "slide1/Title");
            Assert.Equal(new Vector2(80, -40), ((RectTransform)title.transform).anchoredPosition);
            Assert.Equal(new Vector2(800, 120), ((RectTransform)title.transform).sizeDelta);
            var uv = title.GetComponent<RawImage>().uvRect;
            // The title uses a separate atlas 1024 high, so its 800 by 120 region gives a width of
            // 0.78125 and a height of ≈ 0.117.
            Assert.Equal((0f, -120f / 1024, 800f / 1024, 120f / 1024), (uv.x, uv.y, uv.width, uv.height));
            // The last argument is a precision of 1 decimal place, so any fill that rounds to 1.0
            // passes.
            Assert.Equal(1f, Find("PresentationBehaviour/m_LoadingManager/m_LoadingImage").GetComponent<Image>().fillAmount, 1);
        }

        [Fact]
        public void PictureWithoutItsHeightOrWidthKeepsTheProportionsOfItsImage()
        {
            InSales();
            var file = StoreFile("Viewer Tour.pptx");
            // This is slide 1's JSON inside the presentation folder that GetAivName names.
            var slide = Path.Combine(file.FileModel.Path, file.GetAivName(), "NewPresentation-1.json");
            // Replace matches the exact text, including the space and comma, and changes every
            // match. If the formatting differed, nothing would be zeroed and the test would no
            // longer cover the missing dimension.
            File.WriteAllText(slide, File.ReadAllText(slide).Replace("\"Height\": 120,", "\"Height\": 0,").Replace("\"Width\": 400,", "\"Width\": 0,"));
            Run("Viewer Tour.pptx");

            Assert.Equal(new Vector2(800, 120), ((RectTransform)Find(Slides + "slide1/Title").transform).sizeDelta);
            // Title had its height zeroed and Detail had its width zeroed, yet they still come out
            // at 800 by 120 and 400 by 200. The missing dimension is therefore rebuilt from the
            // other one and the image's proportions.
            Assert.Equal(new Vector2(400, 200), ((RectTransform)Find(Slides + "slide1/Detail").transform).sizeDelta);
        }

        [Fact]
        public void PresentationWhoseFolderIsMissingReportsTheError()
        {
            InSales();
            var file = StoreFile("Viewer Tour.pptx");
            // The recursive delete removes the whole presentation folder, so the viewer finds
            // nothing to open.
            Directory.Delete(Path.Combine(file.FileModel.Path, file.GetAivName()), true);
            // Only error-level logs from these 10 frames are collected and then searched for the
            // init error.
            var errors = Logged(() =>
            {
                Click(Grid + "Viewer Tour.pptx/m_BtnRunPresentation");
                UnityPlayerLoop.RunFrames(10);
            }, LogType.Error);

            Assert.Contains("PRESENTATION VIEWER INIT ERROR: PRESENTATION_NOT_FOUND", errors);
            Assert.Null(Find("PresentationBehaviour"));
            Assert.NotNull(Find("CurrentFolderView"));
        }

        [Fact]
        public void OldSingleFilePresentationIsSplitFirstUnderTheConvertingOverlay()
        {
            InSales();
            bool overlayShown = false;
            EventHandler began = (sender, e) => overlayShown = Find("PresentationConvertorView/m_UI").activeSelf;
            // The player-loop click is called directly here and its result asserted, so a missing
            // button fails at this point.
            Assert.True(UnityPlayerLoop.Click(Grid + "Product Overview.pptx/m_BtnRunPresentation"));
            Assert.True(Until(() => Find("PresentationConvertorView") != null, 10f));
            // The handler is attached only after the convertor view exists and records whether its
            // m_UI was active when conversion began.
            PresentationManager.OnPresentationConvertBegan += began;
            try { Assert.True(Until(() => SlideManager?.ActualSlideID == 1, 20f)); }
            finally { PresentationManager.OnPresentationConvertBegan -= began; }

            var folder = Common.CurrentPresentationPath;
            Assert.True(File.Exists(Path.Combine(folder, "NewPresentation.json")));
            // The split produces one NewPresentation.json plus one NewPresentation-N.json per
            // slide, giving 3, which matches the 3 slides asserted below.
            Assert.Equal(3, Directory.GetFiles(folder, "NewPresentation-*.json").Length);
            Assert.True(overlayShown);
            Assert.False(Find("PresentationConvertorView/m_UI").activeSelf);
            Assert.Equal(3, SlideManager.Presentation.Slides.Count);
            Assert.Equal(new Vector2(1280, 720), SlideManager.SlideSize);
        }

        [Fact]
        public void SlidesAreReachedThroughThumbnailsArrowsAndKeysWithTheirNeighboursPrepared()
        {
            InSales();
            Run("Viewer Tour.pptx");
            // On slide 1, its neighbour slide 2 is already prepared.
            Assert.True(Prepared(2));
            Assert.False(Find(UI + "m_ThumbnailsView/m_ThumbnailsParent").activeSelf);

            Click(UI + "m_ThumbnailsButton");
            Click(UI + "m_ThumbnailsView/m_ThumbnailsParent/Thumbnail3/m_Button");
            Shown(3);
            Assert.True(Prepared(2));
            // On slide 3, only neighbour 2 stays prepared; slide 1 is released, and its childCount
            // of 0 shows its content was removed.
            Assert.False(Prepared(1));
            Assert.Equal(0, Find(Slides + "slide1").transform.childCount);
            // The slide strip moves left by the slide index times the 960 width, so slide 3 (index
            // 2) sits at -1920.
            Assert.Equal(new Vector2(-2 * 960, 0), ((RectTransform)Find("PresentationBehaviour/m_SlideParent").transform).anchoredPosition);

            Click(UI + "m_PreviousButton");
            Shown(2);
            Assert.True(Prepared(1));
            Key(KeyCode.RightArrow);
            Shown(3);
            Key(KeyCode.LeftArrow);
            Key(KeyCode.LeftArrow);
            Shown(1);
            // After coming back to slide 1, slide 3 is no longer a neighbour and is released.
            Assert.False(Prepared(3));
        }

        [Fact]
        public void SlideShownAgainComesBackAsItWasLeft()
        {
            InSales();
            Run("Viewer Tour.pptx");
            Assert.False(Find(Slides + "slide1/Detail").activeSelf);
            Click(Slides + "slide1/Title");
            // Clicking the title shows Detail, and this is the state that must survive leaving the
            // slide.
            Assert.True(Until(() => Find(Slides + "slide1/Detail").activeSelf, 5f));

            GoTo(3);
            // Find returns null here because slide 1's content is gone while slide 3 is shown.
            Assert.Null(Find(Slides + "slide1/Detail"));
            GoTo(1);
            // Detail comes back active, so the slide is rebuilt in the state it was left in, not
            // in its initial one.
            Assert.True(Find(Slides + "slide1/Detail").activeSelf);
        }

        [Fact]
        public void EachSlideViewIsRecordedInTheMeetingStatistics()
        {
            InSales();
            Run("Viewer Tour.pptx");
            GoTo(3);

            var meeting = Get<IMeetingStatisticsController>().ActivePresentationMeeting;
            // 120 is the content id of Viewer Tour, which the later link tests also check.
            Assert.Equal(120, meeting.IdContentMetadata);
            // The statistics are stored as they come: read until the third is there.
            int[] Recorded() => Task.Run(() => Get<CalraToDbContext>().GetPresentationMeetingStatisticsAsync(meeting.LocalDbId)).Result
                .Where(x => x.Action == PresentationStatisticsActionsEnum.GoToSlide).Select(x => x.SlideNumber).ToArray();
            // Expecting 1, 2, 3 after GoTo(3) from slide 1 means slide 2 is recorded as a view on
            // the way.
            Assert.True(Until(() => Recorded().Length == 3, 10f));
            Assert.Equal(new[] { 1, 2, 3 }, Recorded());
        }

        [Fact]
        public void SlideLinkOpensAnotherPresentation()
        {
            InSales();
            Run("Viewer Tour.pptx");
            GoTo(3);
            // The current SlideManager is kept so the wait below only passes once a different
            // viewer instance shows slide 1.
            var first = SlideManager;

            Click(Slides + "slide3/OpenOverview");
            Assert.True(Until(() => SlideManager != first && SlideManager?.ActualSlideID == 1, 20f));
            // 101 is the presentation the link opens; its 1280 by 720 slide size matches the
            // converted single-file presentation.
            Assert.Equal(101, Common.SelectedPresentationId);
            Assert.Equal(new Vector2(1280, 720), SlideManager.SlideSize);
            Assert.Equal(101, Get<IMeetingStatisticsController>().ActivePresentationMeeting.IdContentMetadata);
            // The meeting for 120 stays in the list while the new presentation becomes the active
            // one.
            Assert.Contains(Get<IMeetingStatisticsController>().PresentationMeetings.Cast<CalraTo.MeetingsManagement.Models.PresentationMeeting>(), x => x.IdContentMetadata == 120);
        }

        [Fact]
        public void ThreeDContentOfASlideIsShownWithItsSlide()
        {
            InSales();
            Run("Viewer Tour.pptx");
            var turbine = Find("PresentationBehaviour/m_AssetBundlesParent/Turbine");
            Assert.False(turbine.activeSelf);
            // The turbine and its Blades child already exist while slide 1 is shown; only its
            // active state follows the slide.
            Assert.NotNull(Find("PresentationBehaviour/m_AssetBundlesParent/Turbine/Blades"));

            GoTo(2);
            Assert.True(turbine.activeSelf);
            GoTo(3);
            Assert.False(turbine.activeSelf);
        }

        [Fact]
        public void ThreeDContentOpensAnotherPresentation()
        {
            InSales();
            Run("Viewer Tour.pptx");
            GoTo(2);
            var first = SlideManager;

            Click("PresentationBehaviour/m_AssetBundlesParent/Turbine/OpenOverview");
            // This is the same check as the slide link, but the click lands on a child of the 3D
            // object instead of a slide element.
            Assert.True(Until(() => SlideManager != first && SlideManager?.ActualSlideID == 1, 20f));
            Assert.Equal(101, Common.SelectedPresentationId);
            Assert.Equal(101, Get<IMeetingStatisticsController>().ActivePresentationMeeting.IdContentMetadata);
            Assert.Contains(Get<IMeetingStatisticsController>().PresentationMeetings.Cast<CalraTo.MeetingsManagement.Models.PresentationMeeting>(), x => x.IdContentMetadata == 120);
        }

        [Fact]
        public void LinkToAPresentationNotOnThisDeviceGoesBackToTheFilesWithWhatWasShown()
        {
            InSales();
            var overview = StoreFile("Product Overview.pptx");
            var folder = Path.Combine(overview.FileModel.Path, overview.GetAivName());
            // Each pair gives the slide to go to and the link on it, so the 3D link and the slide
            // link are both tried.
            foreach (var (slide, link) in new[] { (2, "PresentationBehaviour/m_AssetBundlesParent/Turbine/OpenOverview"), (3, Slides + "slide3/OpenOverview") })
            {
                // Not here (the files screen downloads it again): the link leaves the viewer as its close does.
                Assert.True(Until(() => File.Exists(Path.Combine(folder, "Presentation.json")) && overview.Model.FileState.Value == FileStates.COMPLETED, 20f));
                // Presentation.json is the presentation's single-file form; the wait above lets
                // the files screen finish downloading it before its folder is removed again.
                Directory.Delete(folder, true);
                Run("Viewer Tour.pptx");
                GoTo(slide);
                // This Click overload takes the condition that must hold afterwards: the viewer is
                // gone and the folder view is back.
                Click(link, () => Find("PresentationBehaviour") == null && Find("CurrentFolderView") != null);
                Assert.Null(Get<IMeetingStatisticsController>().ActivePresentationMeeting);
            }

            var meetings = Get<IMeetingsController>();
            Wait(meetings.CloseMeeting("Visit at Acme", "", "", ""));
            // Each pass leaves one record for 120, and 101 never appears because it was never
            // opened.
            Assert.Equal(new[] { 120, 120 }, Wait(meetings.GetMeetings(false, 10, 0)).Single(x => x.Title == "Visit at Acme").PresentationMeetings.Select(x => x.IdContentMetadata));
        }

        [Fact]
        public void KioskModeKeepsTheViewerUntilThePinIsGiven()
        {
            InSales();
            Get<ISettingsController>().UpdateSetting("kiosk-use-kiosk", "True");
            Get<ISettingsController>().UpdateSetting("kiosk-pin", "2468");
            Run("Viewer Tour.pptx");

            Click(UI + "m_CloseButton");
            Assert.True(Find("PresentationBehaviour/m_KioskModeView").activeSelf);
            UnityPlayerLoop.TypeText("PresentationBehaviour/m_KioskModeView/m_PinInput", "1111");
            Click("PresentationBehaviour/m_KioskModeView/m_ConfirmButton");
            UnityPlayerLoop.RunFrames(10);
            // The wrong PIN shows an error and the viewer stays in the scene.
            Assert.Equal("Wrong PIN", Find("PresentationBehaviour/m_KioskModeView/m_ErrorText").GetComponent<Text>().text);
            Assert.NotNull(Find("PresentationBehaviour"));

            UnityPlayerLoop.TypeText("PresentationBehaviour/m_KioskModeView/m_PinInput", "2468");
            Click("PresentationBehaviour/m_KioskModeView/m_ConfirmButton");
            Assert.True(Until(() => Find("PresentationBehaviour") == null && Find("CurrentFolderView") != null, 10f));
        }

        [Fact]
        public void ViewerLeftLongerThanTheAutoCloseSettingIsClosedWithItsMeetingOnResume()
        {
            InSales();
            Run("Viewer Tour.pptx");

            // 61 minutes in the background (the setting's 60 by default).
            var forced = PausedFor(Find("PresentationBehaviour/m_UIManager").GetComponent<UIManager>(), 61);
            Assert.True(Until(() => Find("PresentationBehaviour") == null && m_Server.State.Meetings.Any(x => Shows(x, 120)), 20f));
            // Both times are compared as Unix seconds, so sub-second parts and offsets do not
            // cause a mismatch. The server's End must be the time PausedFor returned, not the
            // resume time.
            Assert.Equal(forced.ToUnixTimeSeconds(), DateTimeOffset.Parse((string)m_Server.State.Meetings.Single(x => Shows(x, 120))["End"]).ToUnixTimeSeconds());
        }

        [Fact]
        public void LeavingTheViewerClosesTheMeetingWithWhatWasShownAndGoesBackToTheFiles()
        {
            InSales();
            Run("Viewer Tour.pptx");
            // The title's atlas texture is kept so the test can check after closing that it was
            // destroyed.
            var atlas = Find(Slides + "slide1/Title").GetComponent<RawImage>().mainTexture;
            GoTo(2);

            Click(UI + "m_CloseButton");
            Assert.True(Until(() => Find("PresentationBehaviour") == null && Find("CurrentFolderView") != null, 10f));
            Assert.Null(Get<IMeetingStatisticsController>().ActivePresentationMeeting);
            // A UnityEngine.Object converts to false once it is destroyed, so this asserts the
            // atlas was freed when the viewer closed.
            Assert.False(atlas);

            var meetings = Get<IMeetingsController>();
            Wait(meetings.CloseMeeting("Visit at Acme", "", "", ""));
            var shown = Wait(meetings.GetMeetings(false, 10, 0)).Single(x => x.Title == "Visit at Acme").PresentationMeetings.Single();
            Assert.Equal(120, shown.IdContentMetadata);
            Assert.Equal(new[] { PresentationStatisticsActionsEnum.GoToSlide, PresentationStatisticsActionsEnum.GoToSlide, PresentationStatisticsActionsEnum.CloseOrLeaveSlide },
                shown.PresentationStatistics.Select(x => x.Action));
            // The leave entry is recorded against slide 2, the slide shown when the viewer was
            // closed.
            Assert.Equal(new[] { 1, 2, 2 }, shown.PresentationStatistics.Select(x => x.SlideNumber));
        }
    }
}
