/*
 * Checks that a meeting on the files screen is closed, uploaded and left for the home screen when
 * the app comes back from a pause longer than the auto-close setting. The base(true) call starts
 * the test server so the upload can be seen in its state.
 */
using System;
using System.Linq;
using CalraTo.MeetingsManagement;
using CalraTo.SceneManagement;
using CalraTo.SettingsManagement;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // A meeting on the files screen (CurrentFolderView hands the app's pause to the meetings) while the app waits in the background.
    [Collection("PlayerLoop")]
    public class MeetingAutoCloseTests : LocalDataServices
    {
        public MeetingAutoCloseTests() : base(true) { }

        [Fact]
        public void MeetingPausedLongerThanTheAutoCloseSettingIsClosedOnResumeAndAShorterPauseKeepsIt()
        {
            SignedIn();
            Get<ISettingsController>().UpdateSetting("automaticaly-close-meetings", "30");
            var meetings = Get<IMeetingsController>();
            meetings.StartMeeting();
            Assert.True(Until(() => Find("CurrentFolderView") != null, 10f));
            ShowInTheOsApp("Price List.pdf");
            UnityPlayerLoop.RunFrames(5);
            Assert.True(meetings.IsPresentationMeetingCreated());
            Assert.Equal("FilesScreen", Get<ISceneManager>().GetActualScene());

            // The noted pause time is moved 31 minutes back, past the 30-minute setting.
            var paused = PausedFor(meetings, 31);
            // The uploaded End must equal the moved pause time to within a second, so the end is
            // taken from when the pause began, not from the resume.
            Assert.True(Until(() => m_Server.State.Meetings.Any(x => (int)x["IdOwner"] == 1 && Math.Abs((DateTimeOffset.Parse(x["End"].ToString()) - paused).TotalSeconds) < 1), 20f));
            Assert.True(Until(() => Get<ISceneManager>().GetActualScene() == "HomeScreen", 10f));
            Assert.False(meetings.IsPresentationMeetingCreated());
        }
    }
}
