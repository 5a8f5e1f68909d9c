/*
 * Loads translated UI strings for the chosen language from a local JSON file into a key-to-text
 * dictionary. Each row of the file holds a key with English and Czech texts. At startup the
 * controller reads the version of the copy bundled with the app. Once settings are loaded, it
 * creates or replaces the local file if that file is older, then asks the server for a newer
 * version when online. A newer file is written to disk and Init runs again to reload it, while a
 * language change only reloads the dictionary from the existing file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using Newtonsoft.Json;
using CalraTo.Api;
using CalraTo.Data;
using CalraTo.FileManagement;
using CalraTo.Http;
using CalraTo.SettingsManagement;
using UnityEngine;

namespace CalraTo.LocalizationManagement
{
    public class LocalizationController : BaseInjectingObject, ILocalizationController
    {
        /// <summary>
        /// Raised after Init finds the file current and after every language change.
        /// </summary>
        public event EventHandler OnLanguageLoaded;

        /// <summary>
        /// Fixed list of the languages that have columns in the file; a setting that matches none
        /// of them falls back inside LoadCorrectLanguage.
        /// </summary>
        private List<Language> m_AvailableLanguages = new List<Language>();
        private Dictionary<string, string> m_LanguageDictionary;
        private bool m_IsInitialized = false;

        private IPathManager m_PathManager;
        private ISettingsController m_SettingsController;
        private IApiManager m_ApiManager;
        private IHttpService m_HttpService;
        private IFileManager m_FileManager;

        private string m_LanguageFilePath;
        /// <summary>
        /// Version of the bundled resource file, read in OnInitialized; it stays 0 until that read
        /// completes.
        /// </summary>
        private int m_ResourcesLocalizationVersion;

        private const string m_LanguageResourcesPath = "Languages/localizations";
        private const string m_LocalLanguageFileName = "localizations.json";

        public LocalizationController()
        {
            m_AvailableLanguages.Add(new Language("en-US", "English", (int)LocalizationModel.LanguagesID.ENGLISH));
            m_AvailableLanguages.Add(new Language("cs-CZ", "Czech", (int)LocalizationModel.LanguagesID.CZECH));
        }

        public override void InitializeDependencies()
        {
            InjectDependencies<IPathManager, ISettingsController, CalraToDbContext, IApiManager, IHttpService, IFileManager>();
            m_PathManager = Dependencies<IPathManager>();
            m_SettingsController = Dependencies<ISettingsController>();
            m_ApiManager = Dependencies<IApiManager>();
            m_HttpService = Dependencies<IHttpService>();
            m_FileManager = Dependencies<IFileManager>();
        }

        public override async void OnInitialized()
        {
            // Subscribed before the bundled file is read; the rest of the setup waits for
            // LanguageSettingsLoaded.
            m_SettingsController.LanguageSettingsChanged += OnLanguageSettingsChanged;
            m_SettingsController.LanguageSettingsLoaded += OnLanguageSettingsLoaded;

            string content = await GetLocalizationFromResources(m_LanguageResourcesPath);
            m_ResourcesLocalizationVersion = await GetLanguageVersionAsync(content);
        }

        public List<Language> GetAvailableLanguages()
        {
            return m_AvailableLanguages;
        }

        /// <summary>
        /// Unknown keys and lookups made before any language is loaded both return an empty string.
        /// </summary>
        public string GetLocalizationText(string key)
        {
            if (m_LanguageDictionary != null && m_LanguageDictionary.ContainsKey(key))
                return m_LanguageDictionary[key];

            return "";
        }

        public bool IsInitialized()
        {
            return m_IsInitialized;
        }

        /// <summary>
        /// Picks the first culture whose display name contains Unity's system language name and
        /// whose code has a region part. The result depends on the order in which the runtime lists
        /// cultures, and en-US is returned when nothing matches.
        /// </summary>
        public static string GetCurrentSystemLanguageIso()
        {
            return CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(x => x.DisplayName.Contains(Application.systemLanguage.ToString()))
                .Where(x => x.ToString().Contains('-')).FirstOrDefault()?.ToString() ?? "en-US";
        }

        public void Dispose()
        {
            m_SettingsController.LanguageSettingsChanged -= OnLanguageSettingsChanged;
            m_SettingsController.LanguageSettingsLoaded -= OnLanguageSettingsLoaded;
        }

        private async Task Init()
        {
            // The path is assigned here, so LoadCorrectLanguage needs Init to have run first.
            m_LanguageFilePath = Path.Combine(m_PathManager.OfflineFolderPath, m_LocalLanguageFileName);

            // With no local copy yet, the bundled file is written and UpdateLanguage calls Init
            // again, which then takes the else branch.
            if (!File.Exists(m_LanguageFilePath))
            {
                string content = await GetLocalizationFromResources(m_LanguageResourcesPath);
                await UpdateLanguage(content);
            }
            else
            {
                var setting = m_SettingsController.GetSetting("languageIso");
                // A missing setting passes null, which matches no available language and falls
                // back to the system or default language.
                await LoadCorrectLanguage(setting?.SettingValue);

                // Only logged: with an empty dictionary every lookup returns an empty string and
                // the version read below becomes 0.
                if (m_LanguageDictionary.Count == 0)
                {
                    Debug.LogError("[LocalizationController] Localization file is empty!");
                }

                // The version comes from the languageVersion row just loaded; for example, a local
                // 3 against a bundled 5 replaces the file with the bundled one and reloads it.
                if (!IsLocalLanguageFileUpToDate())
                {
                    Debug.Log("[LocalizationController] Updating local language files");
                    string resourceLangFile = await GetLocalizationFromResources(m_LanguageResourcesPath);
                    await UpdateLanguage(resourceLangFile);
                }
                else
                {
                    Debug.Log("[LocalizationController] Local language file is up to date");
                    m_IsInitialized = true;
                    OnLanguageLoaded?.Invoke(this, null);
                }
            }
        }

        private async void OnLanguageSettingsLoaded(object sender, string languageIso)
        {
            await Init();

            // When offline, the dictionary loaded by Init is kept and the server check is skipped.
            if (m_HttpService.IsOnline)
            {
                await CheckLocalizationVersion();
            }
        }

        private async Task CheckLocalizationVersion()
        {
            int serverVersion = await m_ApiManager.GetLocalizationServerVersionAsync();
            // A missing or non-numeric languageVersion parses as 0, so any server version above 0
            // triggers a download.
            int.TryParse(GetLocalizationText("languageVersion"), out int localVersion);

            if (serverVersion > localVersion)
            {
                string serverJson = await m_ApiManager.GetLocalizationsJsonAsync();
                // A null body from the server leaves the local file as it is.
                if (serverJson != null)
                {
                    await UpdateLanguage(serverJson);
                }
            }
        }

        private async void OnLanguageSettingsChanged(object sender, string languageIso)
        {
            await LoadCorrectLanguage(languageIso);
            // Raised even when the language fell back to another one, since a dictionary was
            // loaded either way.
            OnLanguageLoaded?.Invoke(this, null);
        }

        private async Task LoadCorrectLanguage(string languageIso)
        {
            var lang = m_AvailableLanguages.FirstOrDefault(lan => lan.Iso == languageIso);

            if (lang != null)
            {
                m_LanguageDictionary = await LoadLanguageFromFile(m_LanguageFilePath, lang.LanguageFileColumn);
            }
            else
            {
                string systemIso = GetCurrentSystemLanguageIso();
                // Slovak systems get the Czech column; every other unknown setting falls back to
                // English.
                if (systemIso == "sk-SK")
                    m_LanguageDictionary = await LoadLanguageFromFile(m_LanguageFilePath, (int)LocalizationModel.LanguagesID.CZECH);
                else
                {
                    Debug.LogWarning("[LocalizationController] Language is not avilable, loading default language.");
                    m_LanguageDictionary = await LoadLanguageFromFile(m_LanguageFilePath, (int)LocalizationModel.LanguagesID.ENGLISH);
                }
            }
        }
        #region Localization file handling

        /// <summary>
        /// The whole JSON replaces the file, and Init then reloads the dictionary and repeats the
        /// version check.
        /// </summary>
        private async Task UpdateLanguage(string json)
        {
            string currentLangFilePath = Path.Combine(m_PathManager.OfflineFolderPath, m_LocalLanguageFileName);
            await SaveTextFileOverride(currentLangFilePath, json);

            await Init();
        }

        private bool IsLocalLanguageFileUpToDate()
        {
            int.TryParse(GetLocalizationText("languageVersion"), out int localFileVersion);

            // Only a bundled version strictly above the local one counts as outdated, so a local
            // file of equal or higher version, such as one downloaded from the server, is kept.
            if (m_ResourcesLocalizationVersion > localFileVersion)
                return false;

            return true;
        }

        /// <summary>
        /// Parses on a pool thread and reads the version from the Czech column of the
        /// languageVersion row; a file without that row gives 0.
        /// </summary>
        private async Task<int> GetLanguageVersionAsync(string json)
        {
            return await Task.Run(() =>
            {
                var entities = JsonConvert.DeserializeObject<List<LocalizationEntity>>(json);
                LocalizationEntity langVersion = entities.FirstOrDefault(x => x.RowKey == "languageVersion");

                if (langVersion == null)
                {
                    return 0;
                }

                return Convert.ToInt32(langVersion.Czech);
            });
        }

        private async Task<string> GetLocalizationFromResources(string path)
        {
            // Resources paths are relative to a Resources folder and carry no file extension, so
            // this loads the bundled localizations text asset.
            UnityEngine.Object localizationAsset = await Resources.LoadAsync(path, typeof(TextAsset));
            string localizationText;
            if (localizationAsset == null)
            {
                Debug.LogError("[LocalizationController] file not exist " + path);
                localizationText = null;
            }
            else
            {
                localizationText = ((TextAsset)localizationAsset).text;
            }

            return localizationText;
        }

        /// <summary>
        /// Each row adds its key with the text from the requested column. An ID matching neither
        /// column yields empty strings, and when a key repeats only its first row is kept.
        /// </summary>
        private async Task<Dictionary<string, string>> LoadLanguageFromFile(string path, int languageID)
        {
            Debug.Log("[LocalizationController] Loading localizations from " + path);

            var dictionary = new Dictionary<string, string>();

            List<LocalizationEntity> model = await m_FileManager.LoadJsonAsync<List<LocalizationEntity>>(path);

            for (int i = 0; i < model.Count; i++)
            {
                string lanValue = "";
                string lanKey = model[i].RowKey;

                switch (languageID)
                {
                    case (int)LocalizationModel.LanguagesID.ENGLISH:
                        lanValue = model[i].English;
                        break;
                    case (int)LocalizationModel.LanguagesID.CZECH:
                        lanValue = model[i].Czech;
                        break;
                }

                if (!dictionary.ContainsKey(lanKey))
                    dictionary.Add(lanKey, lanValue);
            }

            return dictionary;
        }

        /// <summary>
        /// Deletes and recreates the file on a pool thread, holding a lock so that two saves from
        /// this class never write the file at the same time.
        /// </summary>
        private Task SaveTextFileOverride(string path, string content)
        {
            return Task.Run(() =>
            {
                if (File.Exists(path))
                {
                    lock (m_ThreadLock)
                    {
                        File.Delete(path);
                    }
                }

                lock (m_ThreadLock)
                {
                    using (var streamWriter = new StreamWriter(new FileStream(path, FileMode.Create)))
                    {
                        streamWriter.Write(content);
                        streamWriter.Flush();
                    }
                }
            });
        }

        /// <summary>
        /// Static, so the lock covers saves from every controller instance.
        /// </summary>
        private static object m_ThreadLock = new object();

        #endregion
    }

    /// <summary>
    /// One row of the localization JSON; Json.NET fills these fields by matching them to the JSON
    /// property names.
    /// </summary>
    public class LocalizationEntity
    {
        public string RowKey;
        public string Czech;
        public string English;
    }
}
