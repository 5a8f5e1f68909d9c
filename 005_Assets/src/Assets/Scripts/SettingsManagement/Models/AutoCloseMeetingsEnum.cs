/*
 * Each value is the auto-close delay in minutes, with 0 meaning never.
 */
namespace CalraTo.SettingsManagement.Models
{
    public enum AutoCloseMeetingsEnum
    {
        Never = 0,
        Minutes30 = 30,
        Hours1 = 60,
        Hours2 = 120
    }
}
