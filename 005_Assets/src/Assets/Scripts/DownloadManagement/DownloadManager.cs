/*
 * Downloads files one at a time through the HTTP service into a temp path, and moves each finished
 * file to its output path. DownloadQueueAsync sorts incoming models into thumbnail, background and
 * file queues. RefreshQueues takes the head of the first non-empty queue in that order and starts
 * StartDownloadAsync, which calls RefreshQueues again when it ends, until all queues are empty and
 * CompleteDownloading resets the totals. Only FILE models feed TotalDownloadingSize and
 * DownloadedSize, which drive the progress event. Pausing cancels the current request and puts its
 * model back at the head of its queue, while a while-paused queue sets m_ForceDownload so work
 * continues despite the pause.
 */
using DependencyInjectionFramework;
using DependecyInjectionFramework.Utils;
using CalraTo.DownloadManagement.Models;
using CalraTo.FileManagement;
using CalraTo.Http;
using CalraTo.UserManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.DownloadManagement
{
    public class DownloadManager : BaseInjectingObject, IDownloadManager
    {
        /// <summary>
        /// Gates the start and completion log lines in StartDownloadAsync.
        /// </summary>
        private static bool DEBUG = true;
        
        public event EventHandler<DownloadProgressEventArgs> OnDownloadProgressChanged;
        public event EventHandler OnDownloadCompleted;
        public event EventHandler<bool> OnDownloadPaused;
        /// <summary>
        /// Raised by CompleteDownloading instead of OnDownloadCompleted when the batch that just
        /// finished was started in force mode.
        /// </summary>
        public event Action OnDownloadWhilePausedCompleted;

        public bool IsPaused
        {
            get => m_IsPaused;
            // Raises OnDownloadPaused only on a real change, so setting the same value twice fires
            // once.
            set
            {
                if (m_IsPaused == value)
                    return;
                m_IsPaused = value;
                OnDownloadPaused?.Invoke(this, m_IsPaused);
            }
        }

        public long TotalDownloadingSize { get; private set; }

        public long DownloadedSize
        {
            get => m_DownloadedSize;
            // Equal values raise nothing, so resetting to 0 when already 0 is silent; otherwise
            // listeners get the new size with the current total and ratio.
            set
            {
                if (m_DownloadedSize == value)
                    return;

                m_DownloadedSize = value;
                OnDownloadProgressChanged?.Invoke(this, new DownloadProgressEventArgs(value, TotalDownloadingSize, Progress));
            }
        }
        
        public float Progress
        {
            get
            {
                // No queued FILE bytes counts as finished; otherwise it is a plain ratio, e.g. 30
                // of 120 bytes gives 0.25.
                if (TotalDownloadingSize == 0 && DownloadedSize == 0)
                    return 1f;

                return (float)DownloadedSize / TotalDownloadingSize;
            }
        }

        public bool IsDownloading
        {
            get
            {
                if (m_ActualDownloadingFile != null)
                {
                    return true;
                }

                // The queues array is built lazily by InitDownloadQueues, so before any queue call
                // with no current file this reports false.
                if (m_DownloadQueues == null)
                {
                    return false;
                }

                for (int i = 0; i < m_DownloadQueues.Length; i++)
                {
                    if (m_DownloadQueues[i].Any())
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        
        public ObservableProperty<DownloadManagerState> DownloadManagerState { get; private set; } = new ObservableProperty<DownloadManagerState>();

        private Queue<DownloadFileModel> m_DownloadQueue { get; set; }
        private Queue<DownloadFileModel> m_ProrityDownloadQueue { get; set; }
        private Queue<DownloadFileModel> m_DownloadWhilePausedQueue { get; set; }
        /// <summary>
        /// These three queues, grouped in m_DownloadQueues, are the ones downloads are drawn from.
        /// </summary>
        private Queue<DownloadFileModel> m_ThumbnailQueue { get; set; } = new Queue<DownloadFileModel>();
        private Queue<DownloadFileModel> m_BackgroundQueue { get; set; } = new Queue<DownloadFileModel>();
        private Queue<DownloadFileModel> m_FileQueue { get; set; } = new Queue<DownloadFileModel>();

        /// <summary>
        /// Finished models of the current batch, kept so IsDownloadingFile still matches them until
        /// CompleteDownloading or StopAllDownloads clears the set.
        /// </summary>
        private HashSet<DownloadFileModel> m_DownloadedFiles { get; set; }
        private IUserManager m_UserManager { get; set; }
        private IHttpService m_HttpService { get; set; }
        private IFileManager m_FileManager { get; set; }
        private IPathManager m_PathManager { get; set; }

        /// <summary>
        /// The model in flight; null means RefreshQueues may start the next one. The progress
        /// callbacks read this field at call time, not a captured model.
        /// </summary>
        private DownloadFileModel m_ActualDownloadingFile { get; set; }

        /// <summary>
        /// Null when no request runs; StopCurrentDownload uses it to decide whether there is a
        /// request to cancel.
        /// </summary>
        private Task<HttpResponse> m_ActualTask { get; set; }

        /// <summary>
        /// Set by DownloadQueueWhilePaused; lets RefreshQueues run while paused and picks the
        /// completion event. Only CompleteDownloading clears it.
        /// </summary>
        private bool m_ForceDownload { get; set; }

        public DownloadManager()
        {
            m_DownloadQueue = new Queue<DownloadFileModel>();
            m_ProrityDownloadQueue = new Queue<DownloadFileModel>();
            m_DownloadWhilePausedQueue = new Queue<DownloadFileModel>();
            m_DownloadedFiles = new HashSet<DownloadFileModel>();
        }

        /// <summary>
        /// Must run before any download, since the download paths read m_UserManager.ActiveUser.
        /// </summary>
        public override void InitializeDependencies()
        {
            InjectDependencies<IUserManager, IHttpService, IFileManager, IPathManager>();
            m_UserManager = Dependencies<IUserManager>();
            m_HttpService = Dependencies<IHttpService>();
            m_FileManager = Dependencies<IFileManager>();
            m_PathManager = Dependencies<IPathManager>();
        }
        
        public async Task DownloadFileAsync(DownloadFileModel fileModel, bool authorized = false)
        {
            // Without a signed-in user the request is dropped silently.
            if (m_UserManager.ActiveUser == null)
            {
                return;
            }

            Queue<DownloadFileModel> queue = new Queue<DownloadFileModel>();
            
            // Any type set by the caller is replaced: priority models go to the thumbnail queue,
            // all others to the file queue.
            fileModel.FileType = fileModel.IsPriority ? DownloadFileType.THUMBNAIL : DownloadFileType.FILE;
            queue.Enqueue(fileModel);

            // DownloadQueueAsync is async void, so this call returns at its first await and the
            // returned task does not follow the download.
            DownloadQueueAsync(queue, authorized);
        }

        public async void DownloadFileWhilePausedAsync(DownloadFileModel fileModel, bool authorized = false)
        {
        }

        /// <summary>
        /// Index order is priority order for RefreshQueues and IsDownloading.
        /// </summary>
        private Queue<DownloadFileModel>[] m_DownloadQueues { get; set; }
       

        /// <summary>
        /// Authorized is only ever OR-ed in, so a model once marked authorized stays so.
        /// </summary>
        public async void DownloadQueueAsync(Queue<DownloadFileModel> queue, bool authorized = false)
        {
            InitDownloadQueues();
            foreach (DownloadFileModel fileModel in queue.ToList())
            {
                fileModel.Authorized |= authorized;

                // A FILE with unknown size gets a HEAD request first so its bytes are in
                // TotalDownloadingSize before it is queued; models are awaited and queued one at a
                // time.
                if (fileModel.FileType == DownloadFileType.FILE && fileModel.FileSize == 0)
                {
                    Debug.LogWarning("[DownloadManager]: File size = 0. Getting size from server. (" + fileModel.FileUrl + ")");
                    await PrepareDownloadingFileAsync(fileModel, authorized);
                }

                switch (fileModel.FileType)
                {
                    case DownloadFileType.THUMBNAIL:
                        m_ThumbnailQueue.Enqueue(fileModel);
                        break;
                    case DownloadFileType.BACKGROUND:
                        m_BackgroundQueue.Enqueue(fileModel);
                        break;
                    case DownloadFileType.FILE:
                        m_FileQueue.Enqueue(fileModel);
                        // Example: files of 100 and 250 bytes give a total of 350, and Progress
                        // reaches 1 once 350 bytes are counted.
                        TotalDownloadingSize += fileModel.FileSize;
                        break;
                    default:
                         Debug.LogError("UNKNOW TYPE");

                        break;

                }
            }
            // If a download is already running this starts nothing; the new items wait their turn.
            RefreshQueues();
        }

        public void DownloadQueueWhilePaused(Queue<DownloadFileModel> queue, bool authorized = false)
        {
            if (!queue.Any())
            {
                return;
            }

            InitDownloadQueues();

            // The first while-paused call drops all queued work and resets the counters; later
            // calls made before completion append to the forced batch. The running request is not
            // stopped here.
            if (!m_ForceDownload)
            {
                foreach (Queue<DownloadFileModel> item in m_DownloadQueues)
                {
                    item.Clear();
                }
                
                TotalDownloadingSize = 0;
                DownloadedSize = 0;
            }
            
            // Set before queuing so RefreshQueues ignores the pause.
            m_ForceDownload = true;

            DownloadQueueAsync(queue, authorized);
        }

        private void InitDownloadQueues()
        {
            if (m_DownloadQueues == null)
            {
                m_DownloadQueues = new Queue<DownloadFileModel>[] { m_ThumbnailQueue, m_BackgroundQueue, m_FileQueue };
            }
        }

        public bool IsDownloadingFile(string fileUrl)
        {
            // Matching is by substring, so a short fileUrl can match a longer URL; running, queued
            // and finished models are all checked.
            if (m_ActualDownloadingFile != null && m_ActualDownloadingFile.FileUrl.Contains(fileUrl))
            {
                return true;
            }

            return m_DownloadQueue.Any(x => x.FileUrl.Contains(fileUrl))
                    || m_ProrityDownloadQueue.Any(x => x.FileUrl.Contains(fileUrl))
                    || m_ThumbnailQueue.Concat(m_BackgroundQueue).Concat(m_FileQueue).Any(x => x.FileUrl.Contains(fileUrl))
                    || m_DownloadedFiles.Any(x => x.FileUrl.Contains(fileUrl));
        }

        public void StopCurrentDownload()
        {
            // A model may be set with no request yet; only the field is cleared then.
            if (m_ActualTask == null)
            {
                m_ActualDownloadingFile = null;
                return;
            }

            if (m_ActualDownloadingFile?.HttpRequest != null)
            {
                m_ActualDownloadingFile.HttpRequest.Cancel = true;
            }
            
            // Reports zero bytes to the model's listener; clearing the fields tells the
            // still-pending StartDownloadAsync that its result is no longer current.
            m_ActualDownloadingFile?.OnDownloadedBytes?.Invoke(0);
            m_ActualDownloadingFile = null;
            m_ActualTask = null;
        }

        public void StopAllDownloads()
        {
            m_DownloadWhilePausedQueue.Clear();
            m_ProrityDownloadQueue.Clear();
            m_DownloadQueue.Clear();
            m_DownloadedFiles.Clear();
            // Builds the array if needed so the loop below never meets null.
            InitDownloadQueues();
            foreach (Queue<DownloadFileModel> queue in m_DownloadQueues)
            {
                queue.Clear();
            }
            StopCurrentDownload();
            DownloadedSize = 0;
            TotalDownloadingSize = 0;
            Debug.Log("[Download Manager]: All downloads stopped.");
        }

        public void PauseDownload()
        {
            // No effect when already paused or nothing is queued or running.
            if (IsPaused || !IsDownloading)
            {
                return;
            }
            
            IsPaused = true;
            
            // Kept in a local because StopCurrentDownload nulls the field.
            var actualDownloadingFile = m_ActualDownloadingFile;
            actualDownloadingFile?.OnDownloadPaused?.Invoke();
            StopCurrentDownload();

            // Queue has no push-front, so each queue is rebuilt with the stopped model first; e.g.
            // current A with queue [B, C] becomes [A, B, C], and resuming restarts A.
            if (actualDownloadingFile != null)
            {
                switch (actualDownloadingFile.FileType)
                {
                    case DownloadFileType.THUMBNAIL:
                        var thumbnailList = m_ThumbnailQueue.ToList();
                        thumbnailList.Insert(0, actualDownloadingFile);
                        m_ThumbnailQueue.Clear();
                        foreach (var fileModel in thumbnailList)
                        {
                            m_ThumbnailQueue.Enqueue(fileModel);
                        }
                        break;
                    case DownloadFileType.BACKGROUND:
                        var backgroundList = m_BackgroundQueue.ToList();
                        backgroundList.Insert(0, actualDownloadingFile);
                        m_BackgroundQueue.Clear();
                        foreach (var fileModel in backgroundList)
                        {
                            m_BackgroundQueue.Enqueue(fileModel);
                        }
                        break;
                    case DownloadFileType.FILE:
                        var filesList = m_FileQueue.ToList();
                        filesList.Insert(0, actualDownloadingFile);
                        m_FileQueue.Clear();
                        foreach (var fileModel in filesList)
                        {
                            m_FileQueue.Enqueue(fileModel);
                        }
                        break;
                }
            }

            Debug.Log("DOWNLAOD PAUSED");
        }

        public void ResumeDownload()
        {
            if (!IsPaused)
            {
                return;
            }
            
            IsPaused = false;

            // Starts the head of the highest-priority queue, which is the model put back by
            // PauseDownload.
            RefreshQueues();
            Debug.Log("DOWNLAOD RESUMED");
        }

        public async Task WaitForEndAsync()
        {
            // Awaits only the request current at call time; returns at once when none runs.
            if (m_ActualTask == null)
            {
                return;
            }

            await m_ActualTask;
        }

        private bool m_IsPaused;
        private long m_DownloadedSize;

        private void RefreshQueues()
        {
            // While paused nothing starts unless a forced batch is active.
            if (IsPaused && !m_ForceDownload)
            {
                return;
            }

            InitDownloadQueues();

            bool isAnyFileToDownload = false;

            for (int i = 0; i < m_DownloadQueues.Length; i++)
            {
                // The slot check means at most one download starts per call.
                if (m_ActualDownloadingFile == null && m_DownloadQueues[i].Any())
                {
                    m_ActualDownloadingFile = m_DownloadQueues[i].Dequeue();
                    m_ActualDownloadingFile.OnDownloadStarted?.Invoke();
                    // StartDownloadAsync is async void: it runs to its first await and returns
                    // here.
                    StartDownloadAsync();
                    break;
                }
            }

            // Reaching this with no current model means every queue was empty, so the batch is
            // complete.
            if (m_ActualDownloadingFile == null)
            {
                foreach (var item in m_DownloadQueues)
                {
                    if (item.Any())
                    {
                        isAnyFileToDownload = true;
                        break;
                    }
                }
            }
            else
            {
                isAnyFileToDownload = true;
            }
            
            if (!isAnyFileToDownload)
            {
                CompleteDownloading();
            }
        }

        private async Task<DownloadFileModel> PrepareDownloadingFileAsync(DownloadFileModel fileModel, bool authorized)
        {
            fileModel.Authorized |= authorized;

            // Sends the user's token only for authorized models, otherwise an empty string; the
            // response is disposed when the size has been read.
            using (var result = await m_HttpService.DoRequestAsync(new HeadRequest(fileModel.FileUrl, fileModel.Authorized ? m_UserManager.ActiveUser?.AccessToken : "")))
            {
                fileModel.FileSize = result.Length;
                fileModel.OnFileSizeChanged?.Invoke(fileModel.FileSize);
                return fileModel;
            }
        }

        private async void StartDownloadAsync()
        {
            if (m_UserManager.ActiveUser == null)
            {
                return;
            }

            // Publishes which kind of file is now downloading.
            switch (m_ActualDownloadingFile.FileType)
            {
                case DownloadFileType.THUMBNAIL:
                    DownloadManagerState.Value = DownloadManagement.Models.DownloadManagerState.DOWNLOADING_THUMBNAIL;
                    break;
                case DownloadFileType.BACKGROUND:
                    DownloadManagerState.Value = DownloadManagement.Models.DownloadManagerState.DOWNLOADING_BACKGROUND;
                    break;
                case DownloadFileType.FILE:
                    DownloadManagerState.Value = DownloadManagement.Models.DownloadManagerState.DOWNLOADING_FILE;
                    break;
                default:
                    DownloadManagerState.Value = Models.DownloadManagerState.IDLE;
                    break;
            }
            
            if (DEBUG)
            {
                Debug.Log("[DownloadManager]: START DOWNLOADING FILE " + m_ActualDownloadingFile.FileUrl + ".");
            }
            
            // A fresh GUID name keeps restarted or overlapping downloads from sharing a temp file;
            // it is moved to the output path only after success.
            string tempPath = Path.Combine(m_PathManager.TempPath, Guid.NewGuid().ToString());
            var httpRequest = new GetRequestWithProgress(
                m_ActualDownloadingFile.FileUrl, 
                tempPath,
                progress =>
                {
                    // Adds only the growth since the last callback, e.g. a last count of 4000 and
                    // a new count of 6500 add 2500 to DownloadedSize.
                    if (m_ActualDownloadingFile.FileType == DownloadFileType.FILE)
                    {
                        var actualSize = (long)m_ActualDownloadingFile.HttpRequest.DownloadedBytes;
                        var diff = actualSize - m_ActualDownloadingFile.LastDownloadedSize;
                        DownloadedSize += diff;
                        m_ActualDownloadingFile.LastDownloadedSize = actualSize;
                        m_ActualDownloadingFile.OnProgressChanged?.Invoke(progress, diff, m_ActualDownloadingFile.FileSize);
                    }
                },
                bytes =>
                {
                    m_ActualDownloadingFile.OnDownloadedBytes?.Invoke(bytes);
                },
                m_ActualDownloadingFile.Authorized ? m_UserManager.ActiveUser.AccessToken : ""
            );

            // Stored on the model so StopCurrentDownload can cancel it and the check after the
            // await can tell whether this request is still current.
            m_ActualDownloadingFile.HttpRequest = httpRequest;

            m_ActualTask = m_HttpService.DoRequestWithProgressAsync(httpRequest);

            var result = await m_ActualTask;
            if (m_ActualDownloadingFile != null && m_ActualDownloadingFile.HttpRequest != httpRequest)
            {
                // Stopped (paused) while under way and another download started since: that one is current now.
                (httpRequest.DownloadHandler as ToFileDownloadHandler)?.Dispose();
                return;
            }
            m_ActualTask = null;
            
            // On error the temp file is not moved; the model's OnError fires, the slot is freed
            // and the next queued model starts.
            if (result.ErrorOccurred)
            {
                Debug.LogError($"Download error occured for {m_ActualDownloadingFile?.FileUrl} {result.StatusCode}");
                (httpRequest.DownloadHandler as ToFileDownloadHandler)?.Dispose();
                m_ActualDownloadingFile?.OnError?.Invoke();
                m_ActualDownloadingFile = null;
                RefreshQueues();
                return;
            }

            (httpRequest.DownloadHandler as ToFileDownloadHandler)?.Dispose();
            result.Request.downloadHandler.Dispose();
            result.Request.Dispose();
            result?.Dispose();
            
            DownloadFileModel downloadingFile = null;
            
            // Null here means the download was stopped, so no completion callbacks, move or
            // Callback follow.
            if (m_ActualDownloadingFile != null)
            {
                if (!IsPaused || m_ForceDownload)
                {
                    // Reports the bytes not yet reported, e.g. size 10000 with 9200 last seen
                    // gives 800, so listeners reach the full size.
                    m_ActualDownloadingFile.OnProgressChanged?.Invoke(1f, m_ActualDownloadingFile.FileSize - m_ActualDownloadingFile.LastDownloadedSize, m_ActualDownloadingFile.FileSize);
                    m_ActualDownloadingFile.OnDownloadedBytes?.Invoke((ulong)m_ActualDownloadingFile.FileSize);
                }

                downloadingFile = m_ActualDownloadingFile;

                if (DEBUG)
                {
                    Debug.Log("[DownloadManager]: COMPLETED DOWNLOADING FILE " + m_ActualDownloadingFile.FileUrl + " (" + m_ActualDownloadingFile.OutputFilePath + ").");
                }

                m_DownloadedFiles.Add(m_ActualDownloadingFile);
                m_ActualDownloadingFile = null;
            }
            
            // The next download starts before this file is moved, so the move overlaps it; the
            // local tempPath and downloadingFile are used because the field is now reused.
            RefreshQueues();
            
            if (downloadingFile != null)
            {
                await m_FileManager.MoveFileAsync(tempPath, downloadingFile.OutputFilePath);
                downloadingFile.Callback?.Invoke();
            }
        }

        /// <summary>
        /// Runs when a refresh finds nothing to do; resets the counters and the finished set, and
        /// clears force mode so the next batch ends with the normal event.
        /// </summary>
        private void CompleteDownloading()
        {
            DownloadManagerState.Value = CalraTo.DownloadManagement.Models.DownloadManagerState.IDLE;
            TotalDownloadingSize = 0;
            DownloadedSize = 0;
            m_DownloadedFiles.Clear();
            
            if (!m_ForceDownload)
            {
                OnDownloadCompleted?.Invoke(this, null);
            }
            else
            {
                m_ForceDownload = false;
                OnDownloadWhilePausedCompleted?.Invoke();
            }
        }
    }
}
