/*
 * Checks that settings start at their defaults, that an update and a language switch survive a
 * full stop and start of the local data services, and that the switch reloads the localized texts.
 */
using System.Linq;
using System.Threading.Tasks;
using CalraTo.Data;
using CalraTo.SettingsManagement;
using Xunit;

namespace CalraTo.Tests
{
    // The settings with the rest of the local data services as Startup joins them.
    [Collection("PlayerLoop")]
    public class SettingsTests : LocalDataServices
    {
        [Fact]
        public void SettingsStartAtDefaultsKeepAnUpdateAndSwitchTheLanguage()
        {
            Start();
            var settings = Get<ISettingsController>();
            // 75 and false are what a fresh database starts with.
            Assert.Equal(75, settings.GetSetting("textures-number").GetInt());
            Assert.False(settings.GetSetting("kiosk-use-kiosk").GetBool());
            string changedTo = null;
            settings.LanguageSettingsChanged += (s, iso) => changedTo = iso;
            settings.UpdateSetting("textures-number", "50");
            // LanguageSettingsChanged fires before UpdateSetting returns, carrying the new ISO
            // code checked next.
            settings.UpdateSetting("languageIso", "cs-CZ");
            Assert.Equal("cs-CZ", changedTo);
            // The localized texts reload in the background, so the Czech string is awaited.
            Assert.True(Until(() => Local("txt_sync_completed") == "Synchronizováno", 10));
            // The updates are written in the background: both are in the database before the app stops.
            Assert.True(Until(() => Task.Run(Get<CalraToDbContext>().GetSettingsAsync).Result
                .Count(x => x.SettingId == "languageIso" && x.SettingValue == "cs-CZ" || x.SettingId == "textures-number" && x.SettingValue == "50") == 2, 10));
            Stop();

            // After the restart both values come from the database rather than the defaults.
            Start();
            settings = Get<ISettingsController>();
            Assert.Equal(50, settings.GetSetting("textures-number").GetInt());
            Assert.Equal("cs-CZ", settings.GetSetting("languageIso").GetString());
            Assert.Equal("Synchronizováno", Local("txt_sync_completed"));
        }
    }
}
