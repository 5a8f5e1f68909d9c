/*
 * Loads and saves the app settings model; IsLoaded tells callers whether AppSettings can be read
 * yet.
 */
using CalraTo.App.Models;
using System.Threading.Tasks;

namespace CalraTo.App.Controllers
{
    public interface IAppSettingsController
    {
        bool IsLoaded { get; }

        AppSettingsModel AppSettings { get; }

        Task LoadAppSettingsAsync();

        Task SaveAppSettingsAsync();
    }
}
