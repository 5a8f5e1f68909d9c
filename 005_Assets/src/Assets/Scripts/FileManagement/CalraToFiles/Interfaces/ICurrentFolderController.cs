/*
 * Holds the current folder as an observable property, so views can react when SetCurrentFolder
 * changes it or Clear resets it.
 */
using DependecyInjectionFramework.Utils;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;

namespace CalraTo.FileManagement.CalraToFiles.Interfaces
{
    public interface ICurrentFolderController
    {
        ObservableProperty<CalraToFolderController> CurrentFolder { get; }

        void Clear();
        void SetCurrentFolder(CalraToFolderController fodler);
    }
}
