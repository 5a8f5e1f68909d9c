/*
 * Builds the app's dependency container, prepares the database, and tears services down again.
 * Configure clears earlier registrations and registers a database context singleton plus
 * interface-to-class mappings. It then initializes the database and completes configuration, and
 * the database step still runs if registration threw, after the error is logged. Dispose looks up
 * selected services and disposes each one it gets. Clear destroys the database before dropping
 * every service.
 */
using CalraTo.Api;
using CalraTo.Assets.Scripts.Cache;
using CalraTo.BugReportManagement;
using CalraTo.ConnectionTesting;
using CalraTo.Data;
using CalraTo.DeviceManagement;
using CalraTo.DownloadManagement;
using CalraTo.FileManagement;
using CalraTo.FileManagement.CalraToFiles;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.LocationManagement;
using CalraTo.LogManagement;
using CalraTo.MeetingsManagement;
using CalraTo.MeetingsManagement.Statistics;
using CalraTo.SceneManagement;
using CalraTo.Shared;
using CalraTo.ShareFilesManagement;
using CalraTo.Utils;
using CalraTo.Utils.WebView;
using CalraTo.SyncManagement;
using CalraTo.UserManagement;
using CalraTo.UserManagement.Controllers;
using CalraTo.SettingsManagement;
using System;
using System.Threading.Tasks;
using CalraTo.App.Controllers;
using UnityEngine;
using DependencyInjectionFramework;


namespace CalraTo.App
{
	public class Startup : IDisposable
	{
		private static bool m_IsInitialized { get; set; }

		public void Configure()
		{
			try
			{
				// Services left from a previous Configure or a Clear are dropped before
				// registering anew.
				DependencyInjectionService.DestroyAllServices();
				// The context is registered under its concrete type rather than an interface, so
				// every lookup in this class asks for CalraToDbContext.
				DependencyInjectionService.AddSingleton<CalraToDbContext>(new CalraToDbContext());
				// Each pair maps an interface to the class the container builds for it;
				// AppSettingsController, for instance, gets its file, path and user managers
				// through these mappings.
				DependencyInjectionService.AddService<IAppSettingsController, AppSettingsController>();
				DependencyInjectionService.AddService<IHttpService, HttpService>();
				DependencyInjectionService.AddService<IApiManager, ApiManager>();
				DependencyInjectionService.AddService<IPathManager, PathManager>();
				DependencyInjectionService.AddService<IFileManager, FileManager>();
				DependencyInjectionService.AddService<IUserManager, UserManager>();
				DependencyInjectionService.AddService<ISceneManager, SceneManager>();
				DependencyInjectionService.AddService<IUserController, UserController>();
				DependencyInjectionService.AddService<IDownloadManager, DownloadManager>();
				DependencyInjectionService.AddService<ILocalizationController, LocalizationController>();
				DependencyInjectionService.AddService<ILogController, LogController>();
				DependencyInjectionService.AddService<IRemoteFilesController, RemoteFilesController>();
				DependencyInjectionService.AddService<IConnectionTestingController, ConnectionTestingController>();
				DependencyInjectionService.AddService<IMeetingsController, MeetingsController>();
				DependencyInjectionService.AddService<ISyncManager, SyncManager>();
				DependencyInjectionService.AddService<IFileSystem, FileSystem>();
                DependencyInjectionService.AddService<ICalraToFileManager, CalraToFileManager>();
				DependencyInjectionService.AddService<ISettingsController, SettingsController>();
				DependencyInjectionService.AddService<ILocationController, LocationController>();
				DependencyInjectionService.AddService<ICalraToPlugin, CalraToPlugin>();
				DependencyInjectionService.AddService<IMeetingStatisticsController, MeetingStatisticsController>();
				DependencyInjectionService.AddService<IDeviceController, DeviceController>();
				DependencyInjectionService.AddService<ICacheController, CacheController>();
				DependencyInjectionService.AddService<IBugReportController, BugReportController>();
				DependencyInjectionService.AddService<IPingToServerController, PingToServerController>();
				DependencyInjectionService.AddService<IWebView, MobileWebView>();
				DependencyInjectionService.AddService<IWebViewController, WebViewController>();
                DependencyInjectionService.AddService<ICurrentFolderController, CurrentFolderController>();
			}
			catch (Exception e)
			{
				// Only the message is logged; registrations made before the failure remain, and
				// configuration continues below.
				Debug.LogError("Can not initialize services. (" + e.Message + ")");
			}

			// Runs before CompleteConfiguration and initializes the database through the singleton
			// registered above.
			ConfigureDatabase();

			DependencyInjectionService.CompleteConfiguration();

			// This static flag is shared by all Startup instances and is set even when
			// registration logged an error.
			m_IsInitialized = true;
		}

		/// <summary>
		/// Uses the context singleton, so it depends on the registration in Configure having
		/// succeeded.
		/// </summary>
		private void ConfigureDatabase()
		{
			DependencyInjectionService.GetService<CalraToDbContext>().InitializeDatabase();

		}

		public void Dispose()
		{
			// The concrete-type lookup matches the singleton registration, and the result is used
			// through the ICalraToDbContext interface.
			ICalraToDbContext dbContext = DependencyInjectionService.GetService<CalraToDbContext>();
			// The null-conditional call skips disposal when the lookup yields null; the same
			// pattern repeats for each service below.
			dbContext?.Dispose();

            ICalraToFileManager calraToFileManager = DependencyInjectionService.GetService<ICalraToFileManager>();
            calraToFileManager?.Dispose();

			IMeetingsController meetingsController = DependencyInjectionService.GetService<IMeetingsController>();
			meetingsController?.Dispose();

			ILocalizationController localizationController = DependencyInjectionService.GetService<ILocalizationController>();
			localizationController?.Dispose();

			ISettingsController settingsController = DependencyInjectionService.GetService<ISettingsController>();
			settingsController?.Dispose();

			IPingToServerController pingController = DependencyInjectionService.GetService<IPingToServerController>();
			pingController?.Dispose();

			IWebViewController webViewController = DependencyInjectionService.GetService<IWebViewController>();
			webViewController?.Dispose();

			// The HTTP service is disposed last, after the controllers above it.
			IHttpService httpService = DependencyInjectionService.GetService<IHttpService>();
			httpService?.Dispose();
		}

		public async Task Clear()
		{
			// The database is destroyed while its context is still registered, because the next
			// line removes all services, and a new Configure is needed before they can be used
			// again.
			await DependencyInjectionService.GetService<CalraToDbContext>().DestroyDatabaseAsync();
			DependencyInjectionService.DestroyAllServices();
		}
	}
}
