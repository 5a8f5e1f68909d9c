// Stand-in for the Unity engine: Caching, the app's asset-bundle cache, a folder UnityCache in the persistent data folder.
using System.IO;

namespace UnityEngine
{
    public struct Cache
    {
        public string path { get; internal set; }
    }

    public static class Caching
    {
        public static Cache defaultCache => new Cache { path = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "UnityCache")).FullName };

        // Removes everything cached; false while a cached file is in use.
        public static bool ClearCache()
        {
            try
            {
                foreach (var entry in new DirectoryInfo(defaultCache.path).GetFileSystemInfos())
                    if (entry is DirectoryInfo dir) dir.Delete(true); else entry.Delete();
            }
            catch (IOException) { return false; }
            return true;
        }
    }
}
