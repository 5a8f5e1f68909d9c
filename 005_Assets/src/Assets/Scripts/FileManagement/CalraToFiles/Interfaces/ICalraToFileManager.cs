/*
 * File manager that owns the root and current folders. It opens files, handles pausing and
 * on-demand downloads, lists the files under a folder, and takes part in sync and disposal. An
 * internal interface is also declared for objects that can request a sync.
 */
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.SyncManagement.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalraTo.FileManagement.CalraToFiles.Interfaces
{
    public interface ICalraToFileManager : ISynchronizable , IDisposable
    {
        CalraToFolderController RootFolder { get; }
        CurrentFolderController CurrentFolderController { get; }
        IFileSystem FileSystem { get; }
        FileManagement.IFileManager FileManager { get; }
        bool CmMode { get; }
        IPathManager PathManager { get; }

        void Open(BaseFileController file);
        void Clear();
        void IOsFilePreviewClosed();
        void PauseDownload();

        void DownloadWhilePaused(BaseFileController fileController);
        void SetOnDemandFileFilterAsync(BaseFileModel file, bool newOnDemand);
        OnDemandFilterModel GetLocalOnDemandFilter(CalraToFileModel file);
        void DownloadOnDemandFileAsync(BaseFileController file);

        List<BaseFileController> GetAllFilesUnderFolder(CalraToFolderController folder);
        Task<FileInfoModel> GetFileInfoAsync(string path, string fileName);
    }

    /// <summary>
    /// IsLatestVersionDownloaded is a settable delegate, so the owning code can plug in its own
    /// check at runtime.
    /// </summary>
    internal interface ISyncRequestable
    {
        bool IsRequestingSynchronization { get; }

        Func<bool> IsLatestVersionDownloaded { get; set; }
    }
}
