/*
 * Injectable settings service. It reads and updates settings by id, returns the user avatar sprite
 * and reacts to a CmMode change. It also clears the cache, resets app data and logs out, with
 * events for language setting loads and changes.
 */
using DependencyInjectionFramework;
using UnityEngine;
using System;
using CalraTo.SettingsManagement.Models;
using CalraTo.UserManagement.Models;

namespace CalraTo.SettingsManagement
{
    public interface ISettingsController: IInjectable
    {
        event EventHandler<string> LanguageSettingsChanged;
        event EventHandler<string> LanguageSettingsLoaded;

        SettingModel GetSetting(string settingId);
        void UpdateSetting(string settingId, string value);
        Sprite GetUserAvatar();
        void CmModChanged(bool value);
        void ClearCache();

        void ResetAppData();

        void LogoutUser();
        void Dispose();
    }
}
