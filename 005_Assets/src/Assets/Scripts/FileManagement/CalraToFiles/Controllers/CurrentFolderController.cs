/*
 * Holds the currently open folder controller in an observable property. Clear sets it to null and
 * SetCurrentFolder replaces it.
 */
using DependecyInjectionFramework.Utils;
using CalraTo.FileManagement.CalraToFiles.Interfaces;

namespace CalraTo.FileManagement.CalraToFiles.Controllers
{
    public class CurrentFolderController : ICurrentFolderController
    {
        public ObservableProperty<CalraToFolderController> CurrentFolder { get; } = new ObservableProperty<CalraToFolderController>();

        public void Clear()
        {
            CurrentFolder.Value = null;
        }

        public void SetCurrentFolder(CalraToFolderController folder)
        {
            CurrentFolder.Value = folder;
        }
    }
}
