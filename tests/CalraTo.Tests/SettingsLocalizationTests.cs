using System.IO;
using CalraTo.Assets.Scripts.Cache;
using CalraTo.FileManagement;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.SettingsManagement;
using DependencyInjectionFramework;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    // Settings and UI texts, with the rest of the local data services as Startup joins them.
    [Collection("PlayerLoop")]
    public class SettingsLocalizationTests : LocalDataServices
    {
        protected override void AddServices()
        {
            DependencyInjectionService.AddService<IHttpService, HttpService>();
            DependencyInjectionService.AddService<ILocalizationController, LocalizationController>();
            DependencyInjectionService.AddService<ISettingsController, SettingsController>();
            DependencyInjectionService.AddService<ICacheController, CacheController>();
        }

        protected override void Start()
        {
            base.Start();
            Assert.True(UnityPlayerLoop.RunUntil(() => Get<ILocalizationController>().IsInitialized(), 10));
        }

        [Fact]
        public void SettingsStartAtDefaultsKeepAnUpdateAndRaiseTheLanguageChange()
        {
            Start();
            var settings = Get<ISettingsController>();
            Assert.Equal(75, settings.GetSetting("textures-number").GetInt());
            Assert.False(settings.GetSetting("kiosk-use-kiosk").GetBool());
            string changedTo = null;
            settings.LanguageSettingsChanged += (s, iso) => changedTo = iso;
            settings.UpdateSetting("textures-number", "50");
            settings.UpdateSetting("languageIso", "cs-CZ");
            Assert.Equal("cs-CZ", changedTo);
            UnityPlayerLoop.RunFrames(5);
            Stop();

            Start();
            settings = Get<ISettingsController>();
            Assert.Equal(50, settings.GetSetting("textures-number").GetInt());
            Assert.Equal("cs-CZ", settings.GetSetting("languageIso").GetString());
        }

        [Fact]
        public void TextsLoadInTheChosenLanguageAndSwitchWithTheLanguageSetting()
        {
            Start();
            var localization = Get<ILocalizationController>();
            Assert.Equal("Synchronized", localization.GetLocalizationText("txt_sync_completed"));
            Assert.Equal("", localization.GetLocalizationText("txt_no_such_key"));

            Get<ISettingsController>().UpdateSetting("languageIso", "cs-CZ");
            Assert.True(UnityPlayerLoop.RunUntil(() => localization.GetLocalizationText("txt_sync_completed") == "Synchronizováno", 10));
        }

        [Fact]
        public void AnOlderLocalLanguageFileIsReplacedByTheNewerResource()
        {
            Directory.CreateDirectory(PathManager.GetOfflineFolderPath());
            File.WriteAllText(Path.Combine(PathManager.GetOfflineFolderPath(), "localizations.json"),
                "[{\"RowKey\":\"languageVersion\",\"Czech\":\"0\",\"English\":\"0\"},{\"RowKey\":\"txt_sync_completed\",\"Czech\":\"x\",\"English\":\"old\"}]");
            Start();
            Assert.Equal("Synchronized", Get<ILocalizationController>().GetLocalizationText("txt_sync_completed"));
        }
    }
}
