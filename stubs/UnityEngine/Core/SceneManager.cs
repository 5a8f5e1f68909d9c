// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes given on the player's command line, loaded by index or name).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        private readonly int m_Index;
        internal Scene(int index) { m_Index = index; }
        public int buildIndex => m_Index;
        public string name => SceneManager.NameOf(m_Index);
    }

    public static class SceneManager
    {
        internal const int DontDestroyScene = -2;
        internal static int ActiveSceneIndex = -1;
        private static int s_Pending = -1;
        private static AsyncOperation s_PendingOp;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static string NameOf(int index) => index == DontDestroyScene ? "DontDestroyOnLoad" : SceneBuilder.NameOf(index);

        public static Scene GetActiveScene() => new Scene(ActiveSceneIndex);
        public static void LoadScene(int sceneBuildIndex) => Request(sceneBuildIndex, sceneBuildIndex.ToString());
        public static void LoadScene(string sceneName) => Request(SceneBuilder.IndexOf(sceneName), sceneName);
        /// <summary>
        /// The async overloads load exactly as LoadScene does, at the end of the current frame,
        /// where Unity loads the scene in the background over several frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Request(sceneBuildIndex, sceneBuildIndex.ToString());
        public static AsyncOperation LoadSceneAsync(string sceneName) => Request(SceneBuilder.IndexOf(sceneName), sceneName);

        // A load happens at the end of the current frame, as Unity does it.
        private static AsyncOperation Request(int index, string what)
        {
            if (index < 0 || index >= SceneBuilder.Count)
            {
                Debug.LogError($"Scene '{what}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            s_PendingOp?.Complete();
            s_Pending = index;
            return s_PendingOp = new AsyncOperation();
        }

        internal static void LoadPending()
        {
            if (s_Pending < 0) return;
            int index = s_Pending; var op = s_PendingOp;
            s_Pending = -1; s_PendingOp = null;
            Load(index);
            op?.Complete();
        }

        internal static void Load(int index)
        {
            s_Pending = -1; s_PendingOp = null;
            foreach (var go in GameObject.s_All.Where(g => g.transform.parent == null && g.m_Scene != DontDestroyScene).ToArray())
                go.DestroyGameObject();
            ActiveSceneIndex = index;
            Time.LevelLoaded();
            SceneBuilder.Build(index);
            sceneLoaded?.Invoke(new Scene(index), LoadSceneMode.Single);
        }
    }
}
