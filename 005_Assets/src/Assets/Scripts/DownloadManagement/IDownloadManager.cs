/*
 * Injectable download manager that runs single DownloadFileModel entries or whole queues. It can
 * be paused and resumed, and it exposes progress, byte sizes and an observable state. Progress
 * reaches listeners through events, with a separate event for downloads made while paused.
 * WaitForEndAsync lets a caller await the end of the current work.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using DependecyInjectionFramework.Utils;
using CalraTo.DownloadManagement.Models;
using System;

namespace CalraTo.DownloadManagement
{
    public interface IDownloadManager : IInjectable
    {
        event EventHandler<DownloadProgressEventArgs> OnDownloadProgressChanged;
        event EventHandler OnDownloadCompleted;
        event EventHandler<bool> OnDownloadPaused;
        event Action OnDownloadWhilePausedCompleted;
        long DownloadedSize { get; set; }
        long TotalDownloadingSize { get; }
        float Progress { get; }
        bool IsPaused { get; set; }
        bool IsDownloading { get; }
        ObservableProperty<DownloadManagerState> DownloadManagerState { get; }
        Task DownloadFileAsync(DownloadFileModel fileModel, bool authorized = false);
        bool IsDownloadingFile(string fileUrl);
        void StopAllDownloads();
        void StopCurrentDownload();
        Task WaitForEndAsync();
        void PauseDownload();
        void ResumeDownload();
        /// <summary>
        /// These return void rather than a Task, so callers cannot await them; completion can only
        /// be observed through the events.
        /// </summary>
        void DownloadFileWhilePausedAsync(DownloadFileModel fileModel, bool authorized = false);
        void DownloadQueueAsync(Queue<DownloadFileModel> queue, bool authorized = false);
        void DownloadQueueWhilePaused(Queue<DownloadFileModel> queue, bool authorized = false);
    }
}
