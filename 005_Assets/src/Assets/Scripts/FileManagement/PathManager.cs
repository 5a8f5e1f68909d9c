/*
 * Works out every app folder from Application.persistentDataPath. Each path getter goes through
 * GetFolder, so reading a path also creates that folder. SetCurrentPresentation holds the selected
 * presentation until the next call.
 */
using System.IO;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using UnityEngine;

namespace CalraTo.FileManagement
{
	// The app's data under Application.persistentDataPath: CalraTo/{Offline/{loginId}/Storages, Temp, AssetBundles}.
	public class PathManager : BaseInjectableObject, IPathManager
	{
		public string RootFolderPath => GetRootFolderPath();
		public string OfflineFolderPath => GetOfflineFolderPath();
		public string TempPath => GetFolder(GetRootFolderPath(), "Temp");
		public string AssetBundlesPath => GetFolder(GetRootFolderPath(), "AssetBundles");

		public string CurrentPath { get; private set; }
		public int SelectedPresentationId { get; private set; }
		public int SelectedPresentationVersion { get; private set; }
		public string SelectedPresentationName { get; private set; }

		/// <summary>
		/// Static, so paths can be read without an injected instance.
		/// </summary>
		public static string GetRootFolderPath() => GetFolder(Application.persistentDataPath, "CalraTo");

		public static string GetOfflineFolderPath() => GetFolder(GetRootFolderPath(), "Offline");

		public string GetOfflineUserPath(int loginId) => GetFolder(OfflineFolderPath, loginId.ToString());

		public string GetOfflineUserStoragesPath(int loginId) => GetFolder(GetOfflineUserPath(loginId), "Storages");

		public void SetCurrentPresentation(string path, string name, int id, int version)
		{
			CurrentPath = path;
			SelectedPresentationName = name;
			SelectedPresentationId = id;
			SelectedPresentationVersion = version;
		}

		public async Task ClearTempFolderAsync()
		{
			string path = TempPath;
			// The TempPath getter has just created the folder, so the recursive delete finds it;
			// the folder is created again right after.
			await Task.Run(() => Directory.Delete(path, true));
			Directory.CreateDirectory(path);
		}

		private static string GetFolder(string parent, string name)
		{
			string path = Path.Combine(parent, name);
			// Does nothing if the folder already exists.
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
