/*
 * Defines the string keys of the app settings and a table of their default values, all stored as
 * strings. Boolean defaults are written with bool.ToString, so they read "False". Numbers are
 * decimal strings, and free-text fields default to empty. The language default is read from the
 * system when the table is built.
 */
using CalraTo.LocalizationManagement;
using System.Collections.Generic;

namespace CalraTo.SettingsManagement.Models
{
    public class SettingId
    {
        #region Scene settings

        public const string TEXTURES = "textures-number";

        #endregion Scene settings

        #region Proxy settings

        public const string USE_PROXY = "proxy-use-proxy";
        public const string PROXY_ADDRESS = "proxy-address";
        public const string PROXY_PORT = "proxy-port";
        public const string USE_PROXY_LOGIN = "proxy-use-login";
        public const string PROXY_USERNAME = "proxy-username";
        public const string PROXY_PASSWORD = "proxy-password";

        #endregion Proxy settings

        #region Localization settings

        public const string LANGUAGE = "languageIso";

        #endregion Localization settings

        #region AR settings

        public const string AR_LIGHT_ESTIMATION = "light-estimation";

        #endregion AR settings

        #region Meetings

        public const string AUTO_CLOSE_MEETINGS = "automaticaly-close-meetings";

        #endregion Meetings

        public const string USE_KIOSK = "kiosk-use-kiosk";
        public const string KIOSK_PIN = "kiosk-pin";

        /// <summary>
        /// Builds a new dictionary on each call, so callers may change it freely; Add would throw
        /// on a repeated key, so each constant is listed once.
        /// </summary>
        public static Dictionary<string, string> GetDefinitions()
        {
            var defaultSettings = new Dictionary<string, string>();
            defaultSettings.Add(TEXTURES, "75");

            defaultSettings.Add(USE_PROXY, false.ToString());
            defaultSettings.Add(PROXY_ADDRESS, "");
            defaultSettings.Add(PROXY_PORT, "");
            defaultSettings.Add(USE_PROXY_LOGIN, false.ToString());
            defaultSettings.Add(PROXY_USERNAME, "");
            defaultSettings.Add(PROXY_PASSWORD, "");

            // Evaluated on each call, so the default follows the device language at that moment.
            defaultSettings.Add(LANGUAGE, LocalizationController.GetCurrentSystemLanguageIso());

            defaultSettings.Add(AR_LIGHT_ESTIMATION, false.ToString());

            defaultSettings.Add(AUTO_CLOSE_MEETINGS, "60");

            defaultSettings.Add(USE_KIOSK, false.ToString());
            defaultSettings.Add(KIOSK_PIN, "");

            return defaultSettings;
        }
    }
}
