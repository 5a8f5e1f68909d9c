/*
 * Keeps one instance of the app object alive for the whole session and uses it to start and stop
 * the app's shared services. Awake claims the static singleton, makes the object survive scene
 * loads and builds the Startup object once. InjectAllDepenencies stores each service.
 * OnInitialized then clears the temp folder, loads app settings, subscribes to login and logout,
 * and starts location tracking. Logging out stops downloads, clears the file manager and loads the
 * login scene. OnDestroy, on the live instance only, stops work, unsubscribes, saves settings,
 * disposes Startup, clears it if ResetApp ran, then raises OnDestroyCompleted.
 */
using DependencyInjectionFramework;
using CalraTo.App.Controllers;
using CalraTo.App.Models;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CalraTo.UserManagement;
using CalraTo.UserManagement.Controllers;
using CalraTo.UserManagement.Models;
using UnityEngine;
using CalraTo.SceneManagement;
using CalraTo.SyncManagement;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.DownloadManagement;
using CalraTo.LogManagement;
using CalraTo.LocationManagement;
using CalraTo.LocalizationManagement;
using CalraTo.FileManagement;
using UnityEngine.Rendering;
using CalraTo.SettingsManagement;

namespace CalraTo.App
{
    public class CalraToApp : BaseInjectingMonoBehaviour
    {
        #region CLASS_VARIABLES
        public bool IsConnectionTestNeeded = true;

        /// <summary>
        /// Set by CreateSingleton to the first instance that wakes. The static getters read it, so
        /// they return null before that Awake runs.
        /// </summary>
        private static CalraToApp m_Instance;

        /// <summary>
        /// Returns null while there is no instance or no injected settings controller. Callers that
        /// read members such as Device need the app to be up and its settings loaded.
        /// </summary>
        public static AppSettingsModel AppSettings
        {
            get { if (m_Instance != null && m_Instance.AppSettingsController != null) return m_Instance.AppSettingsController.AppSettings; return null; }
        }

        /// <summary>
        /// Carries Unity's pause flag: true when the app goes to the background, false when it
        /// resumes.
        /// </summary>
        public event EventHandler<bool> OnApplicationPaused;
        public event Action OnApplicationExit;
        /// <summary>
        /// Raised only by the singleton, at the end of its OnDestroy cleanup, after settings are
        /// saved and Startup is disposed.
        /// </summary>
        public event Action OnDestroyCompleted;

        private bool m_IsInitialized { get; set; }
        #endregion

        #region INSTANCE GETTERS
        public static CalraToApp Instance
        {
            get { return m_Instance; }
        }

        public static bool IsCreated
        {
            get { return m_Instance != null; }
        }
        #endregion

        #region DEPENDENCIES
        private IFileManager m_FileManager { get; set; }
        private IPathManager m_PathManager { get; set; }
        private IUserManager m_UserManager { get; set; }
        private IUserController m_UserController { get; set; }
        private ISceneManager m_SceneManager { get; set; }
        private ISyncManager m_SyncManager { get; set; }
        private ICalraToFileManager m_CalraToFileManager { get; set; }
        private IDownloadManager m_DownloadManager { get; set; }
        private ILogController m_LogController { get; set; }
        private ILocationController m_LocationController { get; set; }
        private ILocalizationController m_LocalizationController { get; set; }
        private IAppVersionController m_AppVersionController { get; set; }
        private ISettingsController m_SettingsController { get; set; }

        public IAppSettingsController AppSettingsController { get; private set; }

        private Startup m_Startup { get; set; }
        private bool m_IsResetingApp { get; set; }
        #endregion

        #region INITIALIZATION
        public override void InitializeDependencies()
        {
            InjectAllDepenencies();
        }

        protected override void Awake()
        {
            // A duplicate destroys its own GameObject and returns before base.Awake, so none of
            // the setup below runs for it.
            if (!CreateSingleton())
                return;
            base.Awake();

            // Keeps the singleton through scene changes, such as the login scene load on logout.
            DontDestroyOnLoad(gameObject);

            // Startup is created and configured at most once per instance. OnDestroy sets it back
            // to null.
            if (m_Startup == null)
            {
                m_Startup = new Startup();
                m_Startup.Configure();
                m_IsInitialized = true;
            }
        }

        private void InjectAllDepenencies()
        {
            InjectDependencies<IFileManager, IPathManager, IUserManager, IUserController, ISceneManager,
                ISyncManager, ICalraToFileManager, IDownloadManager, ILocationController,
                IAppSettingsController, ILocalizationController, IAppVersionController, ISettingsController>();
            m_FileManager = Dependencies<IFileManager>();
            m_PathManager = Dependencies<IPathManager>();
            m_LocalizationController = Dependencies<ILocalizationController>();
            m_UserManager = Dependencies<IUserManager>();
            m_UserController = Dependencies<IUserController>();
            m_SceneManager = Dependencies<ISceneManager>();
            m_SyncManager = Dependencies<ISyncManager>();
            m_CalraToFileManager = Dependencies<ICalraToFileManager>();
            m_DownloadManager = Dependencies<IDownloadManager>();
            m_LocationController = Dependencies<ILocationController>();
            AppSettingsController = Dependencies<IAppSettingsController>();
            m_AppVersionController = Dependencies<IAppVersionController>();
            m_SettingsController = Dependencies<ISettingsController>();
        }

        /// <summary>
        /// The steps run in order: the temp folder is cleared before settings load. Login and
        /// logout events are only handled after the settings finish loading. As async void, any
        /// exception here cannot be awaited by the caller.
        /// </summary>
        public async override void OnInitialized()
        {
            Debug.Log("STARTING APP");

            await m_PathManager.ClearTempFolderAsync();
            await AppSettingsController.LoadAppSettingsAsync();
            m_UserManager.OnUserLoggedIn += Handle_UserManager_OnUserLoggedIn;
            m_UserManager.OnUserLoggedOut += Handle_UserManager_OnUserLoggedOut;
            await m_LocationController.StartLocationService();
        }
        #endregion

        #region DESTRUCTION
        private void Handle_UserManager_OnUserLoggedIn(object sender, CalraToUserModel e)
        {
           
        }

        /// <summary>
        /// Downloads are stopped and the file manager is cleared before switching to the login
        /// scene, so no transfer runs on into the logged-out state.
        /// </summary>
        private async void Handle_UserManager_OnUserLoggedOut(object sender, CalraToUserModel e)
        {
            m_DownloadManager.StopAllDownloads();
            m_CalraToFileManager.Clear();

            await m_SceneManager.LoadSceneAsync("LoginScreen");
        }

        /// <summary>
        /// Fire-and-forget: callers cannot await the reload or observe its errors.
        /// </summary>
        public async void ReloadAppSettingsAsync()
        {
            await AppSettingsController.LoadAppSettingsAsync();
        }

        /// <summary>
        /// Only the singleton does cleanup; duplicates removed in CreateSingleton go straight to
        /// base.OnDestroy. Because the method is async void, the awaited steps can finish after
        /// Unity has destroyed the object. OnDestroyCompleted marks the real end.
        /// </summary>
        protected override async void OnDestroy()
        {
            if (m_Instance == this)
            {
                m_DownloadManager.StopAllDownloads();
                m_SyncManager.StopSyncTimer();

                m_UserManager.OnUserLoggedIn -= Handle_UserManager_OnUserLoggedIn;
                m_UserManager.OnUserLoggedOut -= Handle_UserManager_OnUserLoggedOut;

                await AppSettingsController?.SaveAppSettingsAsync();

                m_Startup?.Dispose();

                // Startup is cleared only when ResetApp set the flag earlier, and only after it
                // has been disposed.
                if (m_IsResetingApp)
                    await m_Startup?.Clear();

                m_Startup = null;

                OnDestroyCompleted?.Invoke();
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Unlike OnDestroy, this waits for running downloads to end, so a caller can await a quiet
        /// state.
        /// </summary>
        public async Task StopAppActivity()
        {
            m_DownloadManager.StopAllDownloads();
            m_SyncManager.StopSyncTimer();
            await m_DownloadManager.WaitForEndAsync();
        }

        /// <summary>
        /// Only sets a flag. The reset itself happens in the next OnDestroy of the singleton.
        /// </summary>
        public void ResetApp()
        {
            m_IsResetingApp = true;
        }

        /// <summary>
        /// Returns true for the first instance, or when called again by that same instance. Returns
        /// false after destroying a second instance's GameObject.
        /// </summary>
        private bool CreateSingleton()
        {
            if (m_Instance == null)
            {
                m_Instance = this;
            }
            else if (m_Instance != this)
            {
                Destroy(gameObject);
                return false;
            }
            return true;
        }
        #endregion

        #region MONOBEHAVIOR_IMPLEMENTATION
        private void OnApplicationPause(bool pause)
        {
            OnApplicationPaused?.Invoke(this, pause);
        }

        /// <summary>
        /// Unity calls this before objects are destroyed on quit, so subscribers run before
        /// OnDestroy.
        /// </summary>
        private void OnApplicationQuit()
        {
            OnApplicationExit?.Invoke();
        }
        #endregion

        #region METHODS

        public void ExitApplication()
        {
            Debug.Log("Exiting application...");
            // Application.Quit is ignored in the Unity Editor.
            Application.Quit();
        }
        #endregion
    }
}
