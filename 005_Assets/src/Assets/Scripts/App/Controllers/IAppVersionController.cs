/*
 * Checks the saved app version against a last compatible version string, resets when the saved
 * version is not compatible, and saves the current version.
 */
using System.Threading.Tasks;

namespace CalraTo.App.Controllers
{
    public interface IAppVersionController
    {
        Task<bool> IsLatestAppVersionCompatibleAsync(string lastCompatibleVersionString);
        Task ResetIfLastSavedVersionIsNotCompatibleAsync(string lastCompatibleVersionString);
        Task SaveAppVersionAsync();
    }
}
