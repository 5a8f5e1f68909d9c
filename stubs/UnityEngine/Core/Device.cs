// Stand-in for the Unity engine: Screen and SystemInfo of this machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// This stub always returns the same two entries, while Unity lists the resolutions the
        /// monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.OSVersion.VersionString;
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string deviceUniqueIdentifier =>
            BitConverter.ToString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName))).Replace("-", "").ToLowerInvariant();
    }
}
