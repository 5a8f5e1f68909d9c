/*
 * Decides whether data left by an earlier install can be kept, by comparing the version string
 * stored in app.version against a minimum compatible version. When it cannot be kept, the whole
 * root data folder is deleted. The class builds its own FileManager and uses static PathManager
 * paths rather than the dependency container. The check reads the file that SaveAppVersionAsync
 * writes, so calling the save first would make the check compare the current version instead of
 * the earlier one.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CalraTo.App.Models;
using CalraTo.FileManagement;
using UnityEngine;

namespace CalraTo.App.Controllers
{
	public class AppVersionController : IAppVersionController
	{
		private IFileManager m_FileManager { get; }

		public AppVersionController()
		{
			m_FileManager = new FileManager();
		}
		
		private const string VERSION_FILENAME = "app.version";

		private string m_FilePath => Path.Combine(PathManager.GetOfflineFolderPath(), VERSION_FILENAME);

		public async Task<bool> IsLatestAppVersionCompatibleAsync(string lastCompatibleVersionString)
		{
			// get latest saved version
			VersionFileModel lastAppVersionFile = await m_FileManager.LoadJsonAsync<VersionFileModel>(m_FilePath);
			// A missing file or an empty version counts as incompatible, so a fresh install also
			// takes the reset path in ResetIfLastSavedVersionIsNotCompatibleAsync.
			if (lastAppVersionFile == null || string.IsNullOrEmpty(lastAppVersionFile.Version))
				return false;

			// convert to version model
			if (!string.IsNullOrEmpty(lastCompatibleVersionString) && TryGetVersionFromString(lastCompatibleVersionString, out var lastCompatibleVersion))
			{
				// A saved version that cannot be parsed returns false, while a bad minimum version
				// throws.
				if (TryGetVersionFromString(lastAppVersionFile.Version, out var lastSavedVersion))
				{
					// compare versions
					var isCompatible = lastSavedVersion >= lastCompatibleVersion;

					var notCompatible = isCompatible ? "" : "not ";

					Debug.Log($"Last saved version ({lastAppVersionFile.Version}) is {notCompatible}compatible with this version of app");

					return isCompatible;
				}
				else return false;
			}
			else throw new ArgumentException("Cannot parse the last compatible version!!!");
		}

		public async Task ResetIfLastSavedVersionIsNotCompatibleAsync(string lastCompatibleVersionString)
		{
			// An ArgumentException from an unparseable minimum propagates out of this method, and
			// no reset happens.
			bool isCompatible = await IsLatestAppVersionCompatibleAsync(lastCompatibleVersionString);

			if (!isCompatible)
			{
				Debug.Log($"Reseting app data.");
				ResetAppData();
			}
		}

		public async Task SaveAppVersionAsync()
		{
			// Any old file is removed before the current Application.version is written.
			if (m_FileManager.FileExsits(m_FilePath))
			{
				await m_FileManager.DeleteFileAsync(m_FilePath);
			}

			VersionFileModel model = new VersionFileModel()
			{
				Version = Application.version
			};

			await m_FileManager.SaveJsonAsync<VersionFileModel>(model, m_FilePath);
		}

		// helpers ---------------------------------------------

		private bool TryGetVersionFromString(string versionString, out VersionModel version)
		{
			version = new VersionModel() { MajorVersion = -1, MinorVersion = -1, Revision = -1 };
			var stringArray = versionString.Split('.');
			if (stringArray.Length < 2) return false; // not valid version

			// major versions
			if (Int32.TryParse(stringArray[0], out int majorVesion))
				version.MajorVersion = majorVesion;
			else return false;

			// minor version
			if (Int32.TryParse(stringArray[1], out int minorVersion))
				version.MinorVersion = minorVersion;
			else return false;

			// revision
			if (stringArray.Length >= 3)
			{
				if (Int32.TryParse(stringArray[2], out int revision))
					version.Revision = revision;
				else return false;
			}

			return true;
		}

		private void ResetAppData()
		{
			// Deletes the root folder recursively; a failure is only logged, so the caller carries
			// on whether or not the data was removed.
			var path = PathManager.GetRootFolderPath();
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}
			catch (Exception e)
			{
				Debug.Log("Can not reset app. (" + e.Message + ")");
			}
		}
	}
}
