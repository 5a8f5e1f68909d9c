/*
 * Loads, creates and saves the app's settings JSON in the offline folder, and records on each
 * login which user ID to keep signed in. OnInitialized uses the user manager that
 * InitializeDependencies resolves, so dependencies must be injected first. AppSettings stays null
 * until LoadAppSettingsAsync runs, and login events that arrive before then change nothing.
 */
using System.IO;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using CalraTo.App.Models;
using CalraTo.FileManagement;
using CalraTo.UserManagement;
using CalraTo.UserManagement.Models;
using UnityEngine;

namespace CalraTo.App.Controllers
{
    public class AppSettingsController : BaseInjectingObject, IAppSettingsController
    {

		private IFileManager m_FileManager { get; set; }
		private IPathManager m_PathManager { get; set; }
		private IUserManager m_UserManager { get; set; }

		public AppSettingsModel AppSettings { get; private set; }

		public bool IsLoaded => AppSettings != null;

		public override void InitializeDependencies()
		{
			InjectDependencies<IFileManager, IPathManager, IUserManager>();
			m_FileManager = Dependencies<IFileManager>();
			m_PathManager = Dependencies<IPathManager>();
			m_UserManager = Dependencies<IUserManager>();
		}

		public override void OnInitialized()
		{
			m_UserManager.OnUserLoggedIn += HandleOnUserLoggedInAsync;
		}

		/// <summary>
		/// Stores the logged-in user's ID when they chose to be kept, or -1 otherwise, then saves
		/// at once so the choice survives a restart.
		/// </summary>
		private async void HandleOnUserLoggedInAsync(object sender, CalraToUserModel e)
		{
			if(AppSettings != null)
			{
				if (e.LoginData.KeepMe)
				{
					AppSettings.KeepUserID = e.LoginData.ID;
				}
				else
				{
					AppSettings.KeepUserID = -1;
				}
				await SaveAppSettingsAsync();
			}
		}

		public async Task LoadAppSettingsAsync()
		{
			string path = Path.Combine(m_PathManager.OfflineFolderPath, AppSettingsModel.APP_SETTINGS_FILE_NAME);

			AppSettings = await m_FileManager.LoadJsonAsync<AppSettingsModel>(path);

			// On a null result, defaults are built and written back to disk before anything reads
			// them.
			if(AppSettings == null)
			{
				AppSettings = new AppSettingsModel();
				AppSettings.Device = new DeviceDataModel();
				await SaveAppSettingsAsync();
			}

			// A file saved without a device entry still loads with Device null, so it is filled in
			// here without saving.
			if(AppSettings.Device == null)
			{
				AppSettings.Device = new DeviceDataModel();
			}
		}

		public async Task SaveAppSettingsAsync()
		{
			string path = Path.Combine(m_PathManager.OfflineFolderPath, AppSettingsModel.APP_SETTINGS_FILE_NAME);
			await m_FileManager.SaveJsonAsync<AppSettingsModel>(AppSettings, path);
		}
	}
}
