using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CalraTo.Tests
{
    [Collection("PlayerLoop")]
    public class VersionGateTests
    {
        [Theory]
        [InlineData("2.1.30", false)]
        [InlineData("2.1.31", true)]
        public void InitAppKeepsDataOnlyFromACompatibleVersion(string savedVersion, bool kept)
        {
            string dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string offline = Path.Combine(dataPath, "CalraTo", "Offline");
            Directory.CreateDirectory(Path.Combine(offline, "7"));
            File.WriteAllText(Path.Combine(offline, "app.version"), "{\"Version\":\"" + savedVersion + "\"}");
            File.WriteAllText(Path.Combine(offline, "7", "store.json"), "{}");
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
            try
            {
                UnityPlayerLoop.Boot(typeof(InitApp).Assembly, new[] { "InitApp" }, new[] { new KeyValuePair<string, string[]>("Home", new string[0]) });
                Assert.True(UnityPlayerLoop.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 10));
                Assert.Equal(kept, File.Exists(Path.Combine(offline, "7", "store.json")));
                Assert.Equal("{\"Version\":\"" + Application.version + "\"}", File.ReadAllText(Path.Combine(offline, "app.version")));
            }
            finally
            {
                UnityPlayerLoop.Shutdown();
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
                Directory.Delete(dataPath, true);
            }
        }
    }
}
