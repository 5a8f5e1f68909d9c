using System.IO;
using CalraTo.FileManagement;
using DependencyInjectionFramework;

namespace CalraTo.Shared
{
    /// <summary>
    /// The viewer's paths and the selected presentation. The app's PathManager holds them: Common reads and sets them there.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Resolved on every access; nothing is cached here.
        /// </summary>
        private static IPathManager PathManager => DependencyInjectionService.GetService<IPathManager>();

        /// <summary>
        /// Folder of the presentation shown (its model, atlases and media).
        /// </summary>
        public static string CurrentPresentationPath
        {
            get => PathManager.CurrentPath;
            // Changes only the path and keeps the current name, id and version.
            set => PathManager.SetCurrentPresentation(value, SelectedPresentationName, SelectedPresentationId, SelectedPresentationVersion);
        }

        /// <summary>
        /// The "Media" folder inside the current presentation's folder.
        /// </summary>
        public static string CurrentMediaPath => Path.Combine(CurrentPresentationPath, "Media");

        /// <summary>
        /// Folder holding the downloaded presentations of the signed-in user, one folder per file id.
        /// </summary>
        public static string PresentationsFolderPath => Path.Combine(PathManager.GetOfflineUserStoragesPath(ViewerData.UserID), "Files");

        public static string AssetBundlesPath => PathManager.AssetBundlesPath;

        public static int SelectedPresentationId => PathManager.SelectedPresentationId;

        public static int SelectedPresentationVersion => PathManager.SelectedPresentationVersion;

        public static string SelectedPresentationName => PathManager.SelectedPresentationName;

        /// <summary>
        /// Sets path, name, id and version together. Use this when switching presentation, so all
        /// four describe the same one.
        /// </summary>
        public static void SetCurrentPresentation(string path, string name, int id, int version)
        {
            PathManager.SetCurrentPresentation(path, name, id, version);
        }
    }
}
