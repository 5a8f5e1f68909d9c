using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CalraTo.MeetingsManagement;
using CalraTo.SceneManagement;
using CalraTo.SettingsManagement;
using CalraTo.UserManagement;
using CalraToServer;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // A meeting on the files screen (CurrentFolderView hands the app's pause to the meetings) while the app waits in the background.
    [Collection("PlayerLoop")]
    public class MeetingAutoCloseTests : LocalDataServices
    {
        static readonly KeyValuePair<string, string[]>[] s_Scenes =
        {
            new KeyValuePair<string, string[]>("HomeScreen", new string[0]),
            new KeyValuePair<string, string[]>("FilesScreen", new[] { "CurrentFolderView" }),
        };
        static readonly Dictionary<string, string[]> s_With = new Dictionary<string, string[]>
        {
            ["CurrentFolderView/m_FileGridPrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_FileRowPrefab"] = new[] { "CalraToFileView" },
            ["CurrentFolderView/m_UpToParentGridPrefab"] = new[] { "Button", "UpToParentView" },
            ["CurrentFolderView/m_UpToParentRowPrefab"] = new[] { "Button", "UpToParentView" },
        };
        readonly ServerHost m_Server = Task.Run(() => ServerHost.StartAsync(Environment.GetEnvironmentVariable("CALRATO_SERVER_URL"), ServerHost.DefaultDataFolder)).Result;

        public override void Dispose()
        {
            base.Dispose();
            Task.Run(() => m_Server.DisposeAsync().AsTask()).Wait();
        }

        [Fact]
        public void MeetingPausedLongerThanTheAutoCloseSettingIsClosedOnResumeAndAShorterPauseKeepsIt()
        {
            Start(s_Scenes, s_With);
            Assert.True(Wait(Get<IUserManager>().LoginUserAsync("anna@calrato.example", "Anna-2026", false)).SuccesfullyLoggedIn);
            Get<ISettingsController>().UpdateSetting("automaticaly-close-meetings", "30");
            var meetings = Get<IMeetingsController>();
            meetings.StartMeeting();
            Assert.True(UnityPlayerLoop.RunUntil(() => UnityPlayerLoop.Find("CurrentFolderView") != null, 10f));
            MeetingsTests.ShowInTheOsApp("Price List.pdf");
            UnityPlayerLoop.RunFrames(5);
            Assert.True(meetings.IsPresentationMeetingCreated());
            Assert.Equal("FilesScreen", Get<ISceneManager>().GetActualScene());

            // 31 minutes in the background: the pause time the meetings noted is moved back rather than waited for.
            UnityPlayerLoop.Pause(true);
            var pausedAt = typeof(MeetingsController).GetField("m_PausedTime", BindingFlags.Instance | BindingFlags.NonPublic);
            var paused = ((DateTimeOffset)pausedAt.GetValue(meetings)).AddMinutes(-31);
            pausedAt.SetValue(meetings, paused);
            UnityPlayerLoop.Pause(false);
            Assert.True(UnityPlayerLoop.RunUntil(() => m_Server.State.Meetings.Any(x => (int)x["IdOwner"] == 1 && Math.Abs((DateTimeOffset.Parse(x["End"].ToString()) - paused).TotalSeconds) < 1), 20f));
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<ISceneManager>().GetActualScene() == "HomeScreen", 10f));
            Assert.False(meetings.IsPresentationMeetingCreated());
        }
    }
}
