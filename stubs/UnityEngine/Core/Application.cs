// Stand-in for the Unity engine: Application (paths in the repository and the user's folder, version, platform, quit, pages handed to the OS opener).
using System;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Czech = 6, English = 10, German = 15, Slovak = 35, Unknown = 42 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event LowMemoryCallback lowMemory { add { } remove { } }

        // The app's version; the oldest compatible one the code names (InitApp) is 2.1.31.
        public static string version => "2.1.31";
        private const string Company = "CalraTo", Product = "CalraTo";
        public static bool isEditor => false;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        // The player stands in for the app's desktop build, a Windows player.
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;

        #region Paths
        private static string s_Root;
        // The repository holding the six numbered folders, found upwards from the working directory or the program.
        internal static string ProjectRoot => s_Root ??= FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory) ?? Directory.GetCurrentDirectory();
        private static string FindRoot(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "005_Assets"))) return d.FullName;
            return null;
        }

        public static string dataPath => Environment.GetEnvironmentVariable("UNITY_DATA_PATH") is { Length: > 0 } p ? p : Path.Combine(ProjectRoot, "005_Assets", "src", "Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath => Folder(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") is { Length: > 0 } p ? p
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), Company, Product));
        public static string temporaryCachePath => Folder(Path.Combine(Path.GetTempPath(), Company, Product));
        private static string Folder(string p) { Directory.CreateDirectory(p); return p; }
        #endregion

        public static void Quit()
        {
            UnityPlayerLoop.QuitRequested = true;
        }
        public static void Quit(int exitCode) => Quit();

        // As on a desktop player, the address goes to the OS's opener (shell execute: xdg-open where Windows is absent).
        public static void OpenURL(string url)
        {
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true })?.Dispose(); }
            catch (System.ComponentModel.Win32Exception e) { Debug.LogWarning("Application.OpenURL: " + e.Message); }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            if (Thread.CurrentThread.ManagedThreadId == UnityPlayerLoop.MainThreadId) logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
