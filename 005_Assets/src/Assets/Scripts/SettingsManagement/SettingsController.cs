/*
 * Keeps the app's settings in memory, backed by the local database, and runs account actions from
 * the settings screen. On initialization it subscribes to user login and loads the stored
 * settings. It then adds a default row for any definition the database lacks, and announces the
 * loaded language. Reads use the in-memory list, while UpdateSetting changes a model in that list
 * and then writes it back. On login it matches the language setting to the user, downloads the
 * avatar to a temp file and moves it into the user's offline folder, where GetUserAvatar reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using CalraTo.Api;
using CalraTo.App;
using CalraTo.Assets.Scripts.Cache;
using CalraTo.Data;
using CalraTo.DownloadManagement;
using CalraTo.DownloadManagement.Models;
using CalraTo.FileManagement;
using CalraTo.SceneManagement;
using CalraTo.SettingsManagement.Models;
using CalraTo.UserManagement;
using CalraTo.UserManagement.Controllers;
using CalraTo.UserManagement.Models;
using UnityEngine;

namespace CalraTo.SettingsManagement
{
    public class SettingsController : BaseInjectingObject, ISettingsController
    {
        private IUserManager m_UserManager;
        private CalraToDbContext m_DbContext;
        private IFileManager m_FileManager { get; set; }
        private IPathManager m_PathManager;
        private IApiManager m_ApiManager;
        private IDownloadManager m_DownloadManager;
        private ICacheController m_CacheController;
        private ISceneManager m_SceneManager;
        private IUserController m_UserController;

        /// <summary>
        /// Null until InitializeSettings finishes, so GetSetting returns null before then.
        /// </summary>
        private List<SettingModel> m_Settings;
        /// <summary>
        /// Set only on login. Before that, File.Exists in GetUserAvatar gets null, returns false,
        /// and no sprite is made.
        /// </summary>
        private string m_AvatarPath;
        
        public event EventHandler<string> LanguageSettingsChanged;
        public event EventHandler<string> LanguageSettingsLoaded;

        public override void InitializeDependencies()
        {
            InjectDependencies<IUserManager, CalraToDbContext, IPathManager, IApiManager, 
                IDownloadManager, ICacheController, ISceneManager, IFileManager, IUserController>();
            
            m_UserManager = Dependencies<IUserManager>();
            m_DbContext = Dependencies<CalraToDbContext>();
            m_PathManager = Dependencies<IPathManager>();
            m_ApiManager = Dependencies<IApiManager>();
            m_DownloadManager = Dependencies<IDownloadManager>();
            m_CacheController = Dependencies<ICacheController>();
            m_SceneManager = Dependencies<ISceneManager>();
            m_FileManager = Dependencies<IFileManager>();
            m_UserController = Dependencies<IUserController>();
        }

        public override async void OnInitialized()
        {
            // Subscribed before the await, so a login during the settings load still reaches the
            // handler.
            m_UserManager.OnUserLoggedIn += HandleOnUserLoggedInAsync;
            await InitializeSettings();
            // Runs only after the settings list is filled, so languageIso is found.
            LanguageSettingsLoaded?.Invoke(this, GetSetting("languageIso").SettingValue);
        }

        private async Task InitializeSettings()
        {
            // Definitions missing from the database get a row holding their default value. For
            // example, if the definitions are languageIso and X and the database holds only
            // languageIso, a row for X is inserted and the list is read again.
            m_Settings = await m_DbContext.GetSettingsAsync();
            
            var settingDefinitions = SettingId.GetDefinitions();
            bool settingsChanged = false;
            foreach (var settingDefinition in settingDefinitions)
            {
                var setting = m_Settings.FirstOrDefault(value => value.SettingId == settingDefinition.Key);

                if (setting == null)
                {
                    Debug.Log("Updating settings database, adding new setting: " + settingDefinition.Key);
                    await m_DbContext.InsertSettingAsync(new SettingModel(settingDefinition.Key, settingDefinition.Value));
                    settingsChanged = true;
                }
            }

            if (settingsChanged)
            {
                // Reread so inserted rows appear in m_Settings with whatever the database set on
                // insert.
                m_Settings = await m_DbContext.GetSettingsAsync();
            }
        }

        public SettingModel GetSetting(string settingId)
        {
            var settings = m_Settings;
            if (settings == null)
                return null;
            return settings.FirstOrDefault(value => value.SettingId == settingId);
        }

        public async void UpdateSetting(string settingId, string value)
        {
            // The model is the same object held in m_Settings, so the new value shows in reads at
            // once, before the database write finishes.
            var setting = GetSetting(settingId);
            setting.SettingValue = value;
            
            // Listeners hear of a language change before it is persisted.
            if (settingId == "languageIso")
            {
                LanguageSettingsChanged?.Invoke(this, value);
            }
            
            await m_DbContext.UpdateSettingAsync(setting);
        }

        public Sprite GetUserAvatar()
        {
            if (File.Exists(m_AvatarPath))
            {
                var fileData = File.ReadAllBytes(m_AvatarPath);
                // The 1x1 size is a placeholder; LoadImage resizes the texture to the decoded
                // image.
                Texture2D tex2D = new Texture2D(1, 1);
                tex2D.LoadImage(fileData);
                
                // The pivot sits at the sprite's centre.
                return Sprite.Create(tex2D, new Rect(0.0f, 0.0f, tex2D.width, tex2D.height), new Vector2(0.5f, 0.5f));
            }

            return null;
        }

        public void ClearCache()
        {
            m_CacheController.ClearCache();
        }

        public void ResetAppData()
        {
            CalraToApp.Instance.ResetApp();
            // The handler is attached before Destroy is requested. It deletes the whole root data
            // folder, recursively, and then opens the login scene.
            CalraToApp.Instance.OnDestroyCompleted += DeleteDataAndReload;
            UnityEngine.Object.Destroy(CalraToApp.Instance.gameObject);
        }

        private async void DeleteDataAndReload()
        {
            await m_FileManager.DeleteDirectoryAsync(m_PathManager.RootFolderPath, true);
            await m_SceneManager.LoadSceneAsync("LoginScreen");
        }
        
        public async void LogoutUser()
        {
            // App activity is stopped before the active user is logged out.
            await CalraToApp.Instance.StopAppActivity();
            await m_UserController.LogoutActiveUserAsync();
        }

        private object m_ThreadLock = new object();

        private async void DownloadAvatarAsync(Action callback)
        {
            var url = m_ApiManager.GetAvatarUrl(m_UserManager.ActiveUser.LoginDataId);
            // This name must match the one SaveDownloadedAvatarAsync reads from the temp folder.
            var fileName = "tmpAvatar.png";
            var model = new DownloadFileModel(url, m_PathManager.TempPath, fileName, false);
            model.Callback = () =>
            {
                callback?.Invoke();
            };
            
            await m_DownloadManager.DownloadFileAsync(model, true);
        }

        protected async void SaveDownloadedAvatarAsync()
        {
            // Moves the finished download into m_AvatarPath. If the move fails, the error is
            // logged and the previous avatar file is left alone.
            var tmpFile = Path.Combine(m_PathManager.TempPath, "tmpAvatar.png");

            try
            {
                await m_FileManager.MoveFileAsync(tmpFile, m_AvatarPath);
            }
            catch (Exception e)
            {
                Debug.LogError("Can not move downloaded avatar file: " + e.Message);
            }
        }
        
        private void HandleOnUserLoggedInAsync(object sender, CalraToUserModel user)
        {
            // Keeps the language setting in step with the account that just logged in.
            if (GetSetting("languageIso").SettingValue != user.LanguageIso)
            {
                UpdateSetting("languageIso", user.LanguageIso);
            }

            // Set before the download starts, so the move in SaveDownloadedAvatarAsync targets
            // this user's folder.
            m_AvatarPath = Path.Combine(m_PathManager.GetOfflineUserPath(user.LoginDataId), "Avatar.png");
            
            DownloadAvatarAsync(SaveDownloadedAvatarAsync);
        }

        public async void CmModChanged(bool value)
        {
            // Ignored when nobody is logged in. Otherwise the flag is stored on the user model and
            // the whole user row is saved.
            if (m_UserManager.ActiveUser != null)
            {
                m_UserManager.ActiveUser.CMMode = value;
                await m_DbContext.UpdateUserAsync(m_UserManager.ActiveUser);
            }
            
        }
        
        
        public void Dispose()
        {
            // Removes the login subscription made in OnInitialized.
            m_UserManager.OnUserLoggedIn -= HandleOnUserLoggedInAsync;
        }
    }
}
