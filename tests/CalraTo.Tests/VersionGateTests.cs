/*
 * Runs the app's first scene against an offline folder holding a saved version file and one store
 * file under folder 7, then waits for scene 1 to become active. Saved data from 2.1.30 must be
 * deleted and data from 2.1.31 kept, and in both cases the version file must hold the running
 * Application.version afterwards.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CalraTo.Tests
{
    // The first scene (InitApp, the version gate) before scene 1, the login screen.
    [Collection("PlayerLoop")]
    public class VersionGateTests : LocalDataServices
    {
        [Theory]
        [InlineData("2.1.30", false)]
        [InlineData("2.1.31", true)]
        public void InitAppKeepsDataOnlyFromACompatibleVersion(string savedVersion, bool kept)
        {
            string offline = Path.Combine(m_Folder, "CalraTo", "Offline");
            Directory.CreateDirectory(Path.Combine(offline, "7"));
            File.WriteAllText(Path.Combine(offline, "app.version"), "{\"Version\":\"" + savedVersion + "\"}");
            File.WriteAllText(Path.Combine(offline, "7", "store.json"), "{}");
            Boot("InitApp");
            // The file checks only run once build index 1 is active, so they see the folder as it
            // stands after InitApp has run.
            Assert.True(Until(() => SceneManager.GetActiveScene().buildIndex == 1, 10));
            Assert.Equal(kept, File.Exists(Path.Combine(offline, "7", "store.json")));
            Assert.Equal("{\"Version\":\"" + Application.version + "\"}", File.ReadAllText(Path.Combine(offline, "app.version")));
        }
    }
}
