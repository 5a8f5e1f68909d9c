/*
 * Keeps the active user's company file tree in step with the server, and sends the files that need
 * fetching to the download manager. After login, InitOfflineStoreAsync loads the cached store
 * snapshot and asset bundle list from disk, builds the controller tree through ProcessStore, and
 * registers this object with the sync manager. SyncDataAsync then fetches the remote snapshot and
 * bundle versions. It rebuilds or merges the tree when the snapshot is newer, saves both to disk,
 * and walks the tree to fill one queue of thumbnail, file, asset bundle and background downloads.
 * The tree root, the flat source map, the last processed snapshot, the merged bundle list and the
 * m_IsSyncing flag are shared by all these steps. Open sends a controller to folder navigation,
 * the presentation viewer, the XR experience or the native plugin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DependecyInjectionFramework.Utils;
using DependencyInjectionFramework;
using CalraTo.Api;
using CalraTo.App;
using CalraTo.AssetBundles;
using CalraTo.Data;
using CalraTo.DownloadManagement;
using CalraTo.DownloadManagement.Models;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Dto;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.LocationManagement;
using CalraTo.LocationManagement.Models;
using CalraTo.MeetingsManagement;
using CalraTo.MeetingsManagement.Models;
using CalraTo.SettingsManagement;
using CalraTo.Shared;
using CalraTo.SyncManagement;
using CalraTo.SyncManagement.Interfaces;
using CalraTo.UserManagement;
using CalraTo.UserManagement.Models;
using CalraTo.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace CalraTo.FileManagement.CalraToFiles
{
    /// <summary>
    /// Built through the injection framework, so InitializeDependencies must run before
    /// OnInitialized. Disposing it only calls Clear.
    /// </summary>
    public class CalraToFileManager : BaseInjectingObject, ICalraToFileManager, ISynchronizable, IDisposable
    {
        public IFileSystem FileSystem { get; private set; }
        public IFileManager FileManager { get; private set; }
        public IPathManager PathManager { get; private set; }
        private IUserManager m_UserManager { get; set; }
        private IDownloadManager m_DownloadManager { get; set; }
        private IApiManager m_ApiManager { get; set; }
        private ISyncManager m_SyncManager { get; set; }
        private ICurrentFolderController m_CurrentFolderController { get; set; }
        private IMeetingsController m_MeetingsController { get; set; }
        private ILocationController m_LocationController { get; set; }
        private ICalraToPlugin m_CalratoPlugin { get; set; }
        private ISettingsController m_SettingsController { get; set; }
        private IMeetingStatisticsController m_MeetingStatisticsController { get; set; }
        private CalraToDbContext m_DbContext { get; set; }

        /// <summary>
        /// Flat map of every controller in the tree, keyed by string, so callbacks and the pause
        /// handler can reach all files at any folder depth. FindFile looks entries up by the file
        /// id as a string. ProcessStore fills it by ref on the first build and later merges it
        /// through UpdateSources.
        /// </summary>
        private Dictionary<string, BaseFileController> m_Sources;
        public CalraToFolderController RootFolder { get; private set; }
        public CurrentFolderController CurrentFolderController { get; private set; }

        /// <summary>
        /// True only when the active user is a content maker and also has CMMode switched on; a
        /// null user gives false. Its negation is passed as the release flag, which picks the
        /// released or the dev asset bundle set for the API call and the JSON file on disk.
        /// </summary>
        public bool CmMode
        {
            get
            {
                return (m_UserManager.ActiveUser?.IsContentMaker ?? false) && (m_UserManager.ActiveUser?.CMMode ?? false);
            }
        }

        /// <summary>
        /// Last processed store snapshot. Its LastModified decides whether a newly loaded or
        /// fetched snapshot is processed. While it is null, SyncDataAsync is not held back by
        /// downloads in progress.
        /// </summary>
        private FileSystemDto m_Store { get; set; }
        /// <summary>
        /// Merged bundle metadata, null until the first UpdateAssetBundles call. SyncDataAsync
        /// checks whether it is null to tell that bundle data arrives for the first time.
        /// </summary>
        private List<AssetBundleInfoModel> m_AssetBundles { get; set; }
        /// <summary>
        /// Rebuilt at each sync and filled by the Prepare methods; file, thumbnail and bundle
        /// entries are skipped when an entry with the same FileUrl is already queued. It is null
        /// before the first sync and after Clear, and DownloadWhilePaused does nothing in that
        /// state.
        /// </summary>
        private Queue<DownloadFileModel> m_PreparedDownloadQueue { get; set; }
        /// <summary>
        /// Per-user on-demand flags, loaded in InitOfflineStoreAsync and added to by
        /// SetOnDemandFileFilterAsync.
        /// </summary>
        private List<OnDemandFilterModel> m_OnDemandFilters { get; set; }

        /// <summary>
        /// Set together with m_OpenedFile when a file is handed to the native plugin, and read on
        /// app resume to record how long it was open.
        /// </summary>
        private DateTimeOffset? m_OpenedFileTime { get; set; }
        private CalraToFileController m_OpenedFile { get; set; }

        /// <summary>
        /// Guards the bundle list merge, background queueing, and the start of the bundle JSON load
        /// and save.
        /// </summary>
        private object m_ThreadLock = new object();

        /// <summary>
        /// Declares the dependency types, then resolves each one into a property. Every later
        /// method assumes these are set.
        /// </summary>
        public override void InitializeDependencies()
        {
            // Each type resolved below through Dependencies<T>() has to be listed here.
            InjectDependencies
            <
                IUserManager,
                IDownloadManager,
                IApiManager,
                IFileSystem,
                ISyncManager,
                IPathManager,
                IFileManager,
                ICurrentFolderController,
                IMeetingsController,
                ILocationController,
                ICalraToPlugin,
                ISettingsController,
                IMeetingStatisticsController,
                CalraToDbContext
            >();

            FileSystem = Dependencies<IFileSystem>();
            FileManager = Dependencies<IFileManager>();
            PathManager = Dependencies<IPathManager>();
            m_UserManager = Dependencies<IUserManager>();
            m_ApiManager = Dependencies<IApiManager>();
            m_DownloadManager = Dependencies<IDownloadManager>();
            m_SyncManager = Dependencies<ISyncManager>();
            m_CurrentFolderController = Dependencies<ICurrentFolderController>();
            m_MeetingsController = Dependencies<IMeetingsController>();
            m_LocationController = Dependencies<ILocationController>();
            m_CalratoPlugin = Dependencies<ICalraToPlugin>();
            m_SettingsController = Dependencies<ISettingsController>();
            m_MeetingStatisticsController = Dependencies<IMeetingStatisticsController>();
            m_DbContext = Dependencies<CalraToDbContext>();
        }

        /// <summary>
        /// Creates the empty source map and the current-folder controller, gives the file system a
        /// reference to this manager, and hooks login, logout and download pause events.
        /// </summary>
        public override void OnInitialized()
        {
            CurrentFolderController = new CurrentFolderController();
            m_Sources = new Dictionary<string, BaseFileController>();

            // Called while RootFolder is still null; the tree exists only after a store is
            // processed.
            FileSystem.InitializeFileSystem(this);

            // The login handler removes itself and the logout handler adds it back, so each login
            // that follows a logout runs the offline init again.
            m_UserManager.OnUserLoggedIn += HandleOnUserLoggedIn;
            m_UserManager.OnUserLoggedOut += HandleOnUserLoggedOut;
            // Pausing moves every IN_QUEUE controller to PAUSED. Resuming moves PAUSED ones back
            // to IN_QUEUE and, if nothing is downloading, runs a full sync to rebuild and send the
            // queue.
            m_DownloadManager.OnDownloadPaused += async (sender, isPaused) =>
            {
                if (isPaused)
                {
                    foreach (var item in m_Sources.Values.Where(x => x.Model.FileState.Value == FileStates.IN_QUEUE))
                    {
                        item.SetFileState(FileStates.PAUSED);
                    }
                }
                else
                {
                    foreach (var item in m_Sources.Values.Where(x => x.Model.FileState.Value == FileStates.PAUSED))
                    {
                        item.SetFileState(FileStates.IN_QUEUE);
                    }

                    // If the download manager is already downloading after resume, no new queue is
                    // built here.
                    if (!m_DownloadManager.IsDownloading)
                    {
                        await SyncDataAsync();
                    }
                }
            };

            base.OnInitialized();
        }

        /// <summary>
        /// Unregistering stops the sync manager from treating this object as synchronizable for the
        /// logged-out user.
        /// </summary>
        private void HandleOnUserLoggedOut(object sender, CalraToUserModel e)
        {
            m_UserManager.OnUserLoggedIn += HandleOnUserLoggedIn;
            m_SyncManager.UnregisterSynchronizableObject(this);
        }

        private void HandleOnUserLoggedIn(object sender, CalraToUserModel e)
        {
            m_UserManager.OnUserLoggedIn -= HandleOnUserLoggedIn;
            // Not awaited. InitOfflineStoreAsync sets m_IsSyncing and m_OfflineStorageInitialized
            // before its first await, so a SyncDataAsync call made meanwhile skips the init and
            // then returns early.
            InitOfflineStoreAsync();
        }

        /// <summary>
        /// Re-entry flag set by both InitOfflineStoreAsync and SyncDataAsync; the sync guard reads
        /// it so two syncs don't build queues over each other.
        /// </summary>
        private bool m_IsSyncing { get; set; }

        public bool IsSyncing()
        {
            return m_IsSyncing;
        }

        /// <summary>
        /// Set at the start of InitOfflineStoreAsync and reset by Clear, so the first sync after a
        /// Clear loads the cached store again.
        /// </summary>
        private bool m_OfflineStorageInitialized { get; set; }

        /// <summary>
        /// Runs the offline init if needed, fetches the remote snapshot and bundle versions, merges
        /// bundles, and picks one of three tree updates. It then saves the snapshot and bundle
        /// list, and builds and sends a new download queue from RootFolder.
        /// </summary>
        public async Task SyncDataAsync()
        {
            if (!m_OfflineStorageInitialized)
            {
                await InitOfflineStoreAsync();
            }

            // Skips when a sync is in progress, or when a snapshot has already been processed and
            // downloads are running, so the queue is not rebuilt in the middle of a download. The
            // first sync, with m_Store still null, proceeds even while downloading.
            if (m_IsSyncing || (m_Store != null && m_DownloadManager.IsDownloading))
            {
                return;
            }

            m_IsSyncing = true;

            // The result may be null; the branches below handle that.
            var store = await GetStoreAsync();
            
            // The platform name comes from GetBundlePlatformName; for example, Android sends
            // "android".
            var assetBundles = await m_ApiManager.GetAllAssetsBundleVersionAsync(!CmMode, GetBundlePlatformName(Application.platform), m_UserManager.ActiveUser.AccessToken);

            // Captured before UpdateAssetBundles, because that call assigns m_AssetBundles when it
            // is null. True means this sync is the first to supply bundle data.
            var assetsManuallyLoaded = m_AssetBundles == null;
            
            if (assetBundles != null)
                UpdateAssetBundles(assetBundles);
            
            // If the fetch returned null, store?.LastModified is null and the lifted comparison is
            // false. Example: processed snapshot at T1 and remote at T2 > T1 means the remote one
            // is processed. If remote is also T1 and bundles arrived for the first time, the
            // existing tree only gets the bundle lists.
            if (m_Store == null || store?.LastModified > m_Store.LastModified)
            {
                if (store != null)
                {
                    ProcessStore(store);
                }
            }
            else if (assetsManuallyLoaded)
            {
                // Reuses the current folder model and attaches the merged bundles, then
                // re-initializes every source so each controller can react to its new bundle list.
                RootFolder.Update(RootFolder.FolderModel, m_AssetBundles);
                foreach (var item in m_Sources)
                {
                    item.Value.Initialize();
                }
            }
            else if (RootFolder == null && store != null)
            {
                ProcessStore(store);
            }

            // Saves whichever snapshot m_Store now holds, which may be the earlier one when the
            // remote snapshot was not newer.
            await SaveStoreAsync(m_Store);
            // Saves the list as fetched, not the merged m_AssetBundles, into the release or dev
            // file chosen by CmMode.
            if (assetBundles != null)
                await SaveAssetBundlesAsync(assetBundles, !CmMode);
            
            // A fresh queue for each sync. It is cleared after hand-off, so a later
            // DownloadWhilePaused starts from an empty queue.
            m_PreparedDownloadQueue = new Queue<DownloadFileModel>();

            PrepareSyncQueue(RootFolder);

            DownloadPreparedQueue(m_PreparedDownloadQueue);

            m_PreparedDownloadQueue.Clear();

            m_IsSyncing = false;
        }

        /// <summary>
        /// Loads the user's on-demand filters, the cached snapshot and the cached bundle list.
        /// Bundles are merged before ProcessStore, so a first build can inject them into the files.
        /// </summary>
        public async Task InitOfflineStoreAsync()
        {
            m_IsSyncing = true;
            m_OfflineStorageInitialized = true;

            m_OnDemandFilters = await m_DbContext.GetOnDemandFileFiltersAsync(m_UserManager.ActiveUser.LoginDataId);

            var store = await LoadStoreAsync();

            if (store != null)
            {
                // The cached bundle list is read only when a cached snapshot exists.
                var assetBundles = await LoadAssetBundlesAsync(!CmMode);
                if (assetBundles != null)
                {
                    UpdateAssetBundles(assetBundles);
                }

                // On the first call m_Store is null, so any cached snapshot is processed; later
                // calls process it only if the file on disk is newer.
                if (m_Store == null || store.LastModified > m_Store.LastModified)
                {
                    ProcessStore(store);
                }
            }

            m_IsSyncing = false;

            // Registration happens whether or not a cached snapshot was found.
            m_SyncManager.RegisterSynchronizableObject(this);
        }

        /// <summary>
        /// Async void, so callers cannot await it. A null controller is ignored, and folders only
        /// change the current folder. Files are routed by extension to the presentation viewer or
        /// the XR path, and anything else goes to the native plugin.
        /// </summary>
        public async void Open(BaseFileController file)
        {
            if (file == null)
            {
                return;
            }

            if (file.Model.FileType == FileTypes.Folder)
            {
                m_CurrentFolderController.SetCurrentFolder(file as CalraToFolderController);
            }
            else
            {
                // Any controller that is not a folder is treated as a CalraToFileController.
                var fileController = file as CalraToFileController;

                if (FileSystem.IsPresentationFormat(fileController.FileModel.Extension))
                {
                    OpenPresentation(fileController);
                }
                else if (FileSystem.IsXrFormat(fileController.FileModel.Extension))
                {
                    OpenXrPresentation(fileController);
                }
                else
                {
                    var path = fileController.GetPathToActualFile();
                    // The file and start time are stored and the resume handler is attached before
                    // the await, so the handler has both values when the app comes back.
                    Application.runInBackground = false;
                    m_OpenedFileTime = DateTimeOffset.Now;
                    m_OpenedFile = fileController;
                    CalraToApp.Instance.OnApplicationPaused += HandleOnApplicationPaused;

                    // If the plugin reports failure, all four changes are reverted and no meeting
                    // is recorded.
                    if (!await m_CalratoPlugin.OpenFile(path))
                    {
                        CalraToApp.Instance.OnApplicationPaused -= HandleOnApplicationPaused;
                        Application.runInBackground = true;
                        m_OpenedFileTime = null;
                        m_OpenedFile = null;
                    }
                }
            }
        }

        public void IOsFilePreviewClosed()
        {
        }

        /// <summary>
        /// Requests the company storage snapshot with the active user's login id and access token.
        /// </summary>
        private async Task<FileSystemDto> GetStoreAsync()
        {
            return await m_ApiManager.GetStoreAsync(
                    Storages.Company,
                    m_UserManager.ActiveUser.LoginData.ID,
                    m_UserManager.ActiveUser.AccessToken);
        }

        /// <summary>
        /// On the first call, builds the tree straight into m_Sources, attaches bundles and shows
        /// the root. Later calls build a separate tree and source map, merge the new model into the
        /// existing RootFolder, and reconcile the map keys. Either way the tree is sorted and the
        /// snapshot recorded.
        /// </summary>
        private void ProcessStore(FileSystemDto store)
        {
            if (RootFolder == null)
            {
                RootFolder = FileSystem.GetFiles(
                        store,
                        m_UserManager.ActiveUser.LoginData,
                        ref m_Sources);

                // Bundles are injected only on the first build; later updates pass them to
                // RootFolder.Update.
                InjectAssetBundles(RootFolder, m_AssetBundles);

                m_CurrentFolderController.SetCurrentFolder(RootFolder);
            }
            else
            {
                // The temporary map only collects keys and controllers for UpdateSources;
                // RootFolder stays the same object.
                var srcs = new Dictionary<string, BaseFileController>();
                var folder = FileSystem.GetFiles(
                       store,
                       m_UserManager.ActiveUser.LoginData,
                       ref srcs);

                RootFolder.Update(folder.Model, m_AssetBundles);

                // Keys present in both maps keep their old controller object, and only new keys
                // bring in controllers from this build.
                UpdateSources(srcs);
            }

            OrderFolder(RootFolder);

            m_Store = store;
        }

        /// <summary>
        /// Sorts folders before files (true sorts first under descending order), then by name, at
        /// every level. Example: [b.pdf, Zeta/, a.pdf, Alpha/] becomes [Alpha/, Zeta/, a.pdf,
        /// b.pdf].
        /// </summary>
        private void OrderFolder(CalraToFolderController folder)
        {
            // Replaces Children with a new sorted list instead of sorting in place.
            folder.FolderModel.Children = folder.FolderModel.Children
                .OrderByDescending(x => x.Model.FileType == FileTypes.Folder)
                .ThenBy(x => x.Model.Name).ToList();

            foreach (var item in folder.FolderModel.Children.Where(x => x.Model.FileType == FileTypes.Folder))
            {
                OrderFolder(item as CalraToFolderController);
            }
        }

        /// <summary>
        /// Removes keys missing from the new map and adds keys not yet present. When m_Sources is
        /// null it takes over the new map, and both loops then find nothing to change.
        /// </summary>
        private void UpdateSources(Dictionary<string, BaseFileController> newSources)
        {
            if (m_Sources == null)
            {
                m_Sources = newSources;
            }

            // ToList takes a snapshot, because removing from the dictionary while enumerating it
            // would throw.
            foreach (var item
                in m_Sources
                    .Where(x => !newSources.Any(y => y.Key == x.Key)).ToList())
            {
                m_Sources.Remove(item.Key);
            }

            foreach (var item in newSources.Where(x => !m_Sources.Any(y => y.Key == x.Key)))
            {
                m_Sources.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// For a folder, queues the thumbnails of its direct children that request sync, files and
        /// folders alike, then recurses into subfolders. For a single file, queues only that file's
        /// thumbnail. Each completed download calls ThumbnailSynced on its controller.
        /// </summary>
        private void PrepareSyncThumbnails(BaseFileController file)
        {
            if (file.Model.FileType == FileTypes.Folder)
            {
                var folder = file as CalraToFolderController;

                foreach (var item
                    in folder.FolderModel.Children
                        .Where(x => x.Model.Thumbnail != null && x.Model.Thumbnail.IsRequestingSynchronization))
                {
                    var escapedBackgroundStorePath = UnityWebRequest.EscapeURL(item.Model.StorePath).Replace(" ", "%20");

                    var thumbnailUrl = m_ApiManager.GetThumbnailUrl(
                             480,
                             item.Model.Store,
                             escapedBackgroundStorePath,
                             (int)item.Model.FileType);

                    var thumbnailDownloadModel = new DownloadFileModel(thumbnailUrl, item.Model.Thumbnail.Path, "", false)
                    {
                        Authorized = true,
                        FileType = DownloadFileType.THUMBNAIL,

                        Callback = () =>
                        {
                            item.ThumbnailSynced();
                        }
                    };

                    // Skips an entry whose URL is already queued, so each thumbnail URL appears at
                    // most once.
                    if (!m_PreparedDownloadQueue.Any(x => x.FileUrl == thumbnailDownloadModel.FileUrl))
                    {
                        m_PreparedDownloadQueue.Enqueue(thumbnailDownloadModel);
                    }
                }

                foreach (var item
                    in folder.FolderModel.Children
                        .Where(x => x.Model.FileType == FileTypes.Folder))
                {
                    PrepareSyncThumbnails(item as CalraToFolderController);
                }
            }
            else
            {
                // A file without a thumbnail, or whose thumbnail does not request sync, adds
                // nothing.
                var fileController = file as CalraToFileController;
                if (fileController.Model.Thumbnail == null || !fileController.Model.Thumbnail.IsRequestingSynchronization) return;

                var escapedBackgroundStorePath = UnityWebRequest.EscapeURL(fileController.Model.StorePath).Replace(" ", "%20");

                var thumbnailUrl = m_ApiManager.GetThumbnailUrl(
                        480,
                        fileController.Model.Store,
                        escapedBackgroundStorePath,
                        (int)fileController.Model.FileType);

                var thumbnailDownloadModel = new DownloadFileModel(thumbnailUrl, fileController.Model.Thumbnail.Path, "", false)
                {
                    Authorized = true,
                    FileType = DownloadFileType.THUMBNAIL,

                    Callback = () =>
                    {
                        fileController.ThumbnailSynced();
                    }
                };

                if (!m_PreparedDownloadQueue.Any(x => x.FileUrl == thumbnailDownloadModel.FileUrl))
                {
                    m_PreparedDownloadQueue.Enqueue(thumbnailDownloadModel);
                }
            }
        }

        /// <summary>
        /// Order matters for the queue: every thumbnail in the subtree goes in first, then
        /// presentation files and their bundles, then folder backgrounds. A null start adds
        /// nothing.
        /// </summary>
        private void PrepareSyncQueue(BaseFileController folder)
        {
            if (folder == null)
            {
                return;
            }

            PrepareSyncThumbnails(folder);

            PrepareSyncFiles(folder);

            if (folder.Model.FileType == FileTypes.Folder)
            {
                PrepareFolders(folder as CalraToFolderController);
            }
        }

        /// <summary>
        /// For each file that requests sync, queues its presentation download and every bundle that
        /// requests sync, then recurses into subfolders. The single-file branch does the same for
        /// one controller without recursing.
        /// </summary>
        private void PrepareSyncFiles(BaseFileController file)
        {
            if (file.Model.FileType == FileTypes.Folder)
            {
                var folder = file as CalraToFolderController;

                foreach (var item
                    in folder.FolderModel.Children
                        .Where(x => x.Model.FileType == FileTypes.File))
                {
                    var fileController = item as CalraToFileController;
                    if (fileController.IsRequestingSynchronization)
                    {
                        // The file is marked IN_QUEUE even if an equal URL is already queued and
                        // this entry is skipped.
                        fileController.SetFileState(FileStates.IN_QUEUE);

                        var fileDownloadUrl = m_ApiManager.GetFileUrl(fileController.FileModel.Id, fileController.FileModel.Version, (int)fileController.FileModel.PreferredQuality);

                        // Example: Version 3 and PreferredQuality value 2 download into
                        // "<Path>/3_2" as "3_2.aiv".
                        var fileDownloadModel = new DownloadFileModel(
                            fileDownloadUrl,
                            Path.Combine(fileController.FileModel.Path, string.Format("{0}_{1}", fileController.FileModel.Version, (int)fileController.FileModel.PreferredQuality)),
                            string.Format("{0}_{1}{2}", fileController.FileModel.Version, (int)fileController.FileModel.PreferredQuality, ".aiv"),
                            false)
                        {
                            // FileSize is the size of the conversion matching PreferredQuality, or
                            // 0 when none matches.
                            Authorized = true,
                            FileSize = fileController.FileModel.Conversions.FirstOrDefault(x => x.Quality == fileController.FileModel.PreferredQuality)?.Size ?? 0L,
                            FileType = DownloadFileType.FILE,

                            OnDownloadStarted = () =>
                            {
                                fileController.PresentationFileDownloadStarted();
                            },
                            Callback = () =>
                            {
                                fileController.PresentationFileDownloadedAsync();
                            },
                            OnDownloadedBytes = (bytes) =>
                            {
                                fileController.PresentationDownloadProgressChanged((long)bytes);
                            },
                            OnDownloadPaused = () => fileController.SetFileState(FileStates.PAUSED),
                        };

                        // Progress is reset only when the entry is really added, so a duplicate
                        // does not zero a download that is already counted.
                        if (!m_PreparedDownloadQueue.Any(x => x.FileUrl == fileDownloadModel.FileUrl))
                        {
                            m_PreparedDownloadQueue.Enqueue(fileDownloadModel);
                            fileController.Model.DownloadedSize = 0;
                        }
                    }

                    // Runs even if the presentation itself needs no download, so a file with only
                    // stale bundles is still marked IN_QUEUE. A missing list or value counts as
                    // empty.
                    foreach (var asset in fileController.FileModel.AssetBundles?.Value?.Where(x => x.IsRequestingSynchronization) ?? Enumerable.Empty<AssetBundleInfoModel>())
                    {
                        fileController.SetFileState(FileStates.IN_QUEUE);
                        // The remote bundle path depends on CM mode, the platform name and the
                        // file's XR type.
                        var fileName = AssetBundleManager.PlatformBundleURL(asset.AssetUrl, CmMode, GetBundlePlatformName(Application.platform), fileController.FileModel.XrFileType);
                        var fileUrl = m_ApiManager.GetAssetBundleUrl(fileName);

                        // The download lands in TempPath under the bundle name without extension.
                        // If the bundle name is X.ext, the callback moves Temp/X to
                        // AssetBundlesPath/X.ext and writes LatestVersion to
                        // AssetBundlesPath/X.version.
                        var assetDownloadModel = new DownloadFileModel(
                            fileUrl,
                            PathManager.TempPath,
                            Path.GetFileNameWithoutExtension(AssetBundleManager.AssetBundleFileName(asset.AssetUrl, CmMode)),
                            false)
                        {
                            Authorized = true,
                            FileSize = asset.Size,
                            FileType = DownloadFileType.FILE,

                            OnDownloadStarted = () =>
                            {
                                // One bundle can belong to several files, so the start and finish
                                // notifications go to every source file whose list holds the same
                                // AssetUrl, not only to the file that queued it.
                                foreach (CalraToFileController sourceFile in m_Sources.Values.Where(x => x.Model.FileType == FileTypes.File))
                                {
                                    if (sourceFile.FileModel.AssetBundles.Value != null)
                                    {
                                        if (sourceFile.FileModel.AssetBundles.Value.Any(x => x.AssetUrl == asset.AssetUrl))
                                        {
                                            sourceFile.AssetBundleFileDownloadStarted();
                                        }
                                    }
                                }
                            },
                            OnDownloadedBytes = (bytes) => asset.DownloadedSize.Value = (long)bytes,
                            Callback = async () =>
                            {
                                var originFileName = Path.Combine(PathManager.TempPath, Path.GetFileNameWithoutExtension(AssetBundleManager.AssetBundleFileName(asset.AssetUrl, CmMode)));
                                var destinationFileName = Path.Combine(PathManager.AssetBundlesPath, AssetBundleManager.AssetBundleFileName(asset.AssetUrl, CmMode));
                                var origineVersionFileName = Path.Combine(PathManager.AssetBundlesPath, Path.GetFileNameWithoutExtension(AssetBundleManager.AssetBundleFileName(asset.AssetUrl, CmMode)) + ".version");

                                // If the downloaded file is missing from TempPath, nothing is
                                // moved, no version file is written and no file is notified.
                                if (File.Exists(originFileName))
                                {
                                    await FileManager.MoveFileAsync(originFileName, destinationFileName);
                                    File.WriteAllText(origineVersionFileName, asset.LatestVersion.ToString());

                                    foreach (CalraToFileController sourceFile in m_Sources.Values.Where(x => x.Model.FileType == FileTypes.File))
                                    {
                                        if (sourceFile.FileModel.AssetBundles.Value != null)
                                        {
                                            if (sourceFile.FileModel.AssetBundles.Value.Any(x => x.AssetUrl == asset.AssetUrl))
                                            {
                                                sourceFile.AssetBundleFileDownloaded();
                                            }
                                        }
                                    }
                                }
                            },
                            OnDownloadPaused = () => {
                                fileController.SetFileState(FileStates.PAUSED);
                            }
                        };

                        // A bundle shared by two files is queued once; the second file is still
                        // marked IN_QUEUE above.
                        if (!m_PreparedDownloadQueue.Any(x => x.FileUrl == assetDownloadModel.FileUrl))
                        {
                            m_PreparedDownloadQueue.Enqueue(assetDownloadModel);
                            asset.DownloadedSize.Value = 0;
                        }
                    }
                }

                foreach (var item
                    in folder.FolderModel.Children
                        .Where(x => x.Model.FileType == FileTypes.Folder))
                {
                    PrepareSyncFiles(item as CalraToFolderController);
                }
            }
            else
            {
                // Same steps for one file controller, used when a sync or DownloadWhilePaused
                // starts at a file instead of a folder.
                var fileController = file as CalraToFileController;
                if (fileController.IsRequestingSynchronization)
                {
                    fileController.SetFileState(FileStates.IN_QUEUE);

                    var fileDownloadUrl = m_ApiManager.GetFileUrl(fileController.FileModel.Id, fileController.FileModel.Version, (int)fileController.FileModel.PreferredQuality);

                    var fileDownloadModel = new DownloadFileModel(
                        fileDownloadUrl,
                        Path.Combine(fileController.FileModel.Path, string.Format("{0}_{1}", fileController.FileModel.Version, (int)fileController.FileModel.PreferredQuality)),
                        fileController.FileModel.Version + "_" + (int)fileController.FileModel.PreferredQuality + ".aiv",
                        false)
                    {
                        Authorized = true,
                        FileSize = fileController.FileModel.Conversions.FirstOrDefault(x => x.Quality == fileController.FileModel.PreferredQuality)?.Size ?? 0L,
                        FileType = DownloadFileType.FILE,

                        OnDownloadStarted = () => fileController.PresentationFileDownloadStarted(),
                        Callback = () => fileController.PresentationFileDownloadedAsync(),
                        OnDownloadedBytes = (bytes) => fileController.PresentationDownloadProgressChanged((long)bytes),
                        OnDownloadPaused = () => fileController.SetFileState(FileStates.PAUSED),
                    };

                    if (!m_PreparedDownloadQueue.Any(x => x.FileUrl == fileDownloadModel.FileUrl))
                    {
                        m_PreparedDownloadQueue.Enqueue(fileDownloadModel);
                        fileController.Model.DownloadedSize = 0;
                    }
                }

                foreach (var asset in fileController.FileModel.AssetBundles?.Value?.Where(x => x.IsRequestingSynchronization) ?? Enumerable.Empty<AssetBundleInfoModel>())
                {
                    fileController.SetFileState(FileStates.IN_QUEUE);
                    var fileName = AssetBundleManager.PlatformBundleURL(asset.AssetUrl, CmMode, GetBundlePlatformName(Application.platform), fileController.FileModel.XrFileType);
                    var fileUrl = m_ApiManager.GetAssetBundleUrl(fileName);

                    var assetDownloadModel = new DownloadFileModel(
                        fileUrl,
                        PathManager.TempPath,
                        Path.GetFileNameWithoutExtension(AssetBundleManager.AssetBundleFileName(asset.AssetUrl, CmMode)),
                        false)
                    {
                        Authorized = true,
                        FileSize = asset.Size,
                        FileType = DownloadFileType.FILE,

                        OnDownloadStarted = () =>
                        {
                            foreach (CalraToFileController item in m_Sources.Values.Where(x => x.Model.FileType == FileTypes.File))
                            {
                                if (item.FileModel.AssetBundles.Value != null)
                                {
                                    if (item.FileModel.AssetBundles.Value.Any(x => x.AssetUrl == asset.AssetUrl))
                                    {
                                        item.AssetBundleFileDownloadStarted();
                                    }
                                }
                            }
                        },
                        OnDownloadedBytes = (bytes) => asset.DownloadedSize.Value = (long)bytes,
                        Callback = async () =>
                        {
                            var originFileName = Path.Combine(PathManager.TempPath, Path.GetFileNameWithoutExtension(AssetBundleManager.AssetBundleFileName(asset.AssetUrl, CmMode)));
                            var destinationFileName = Path.Combine(PathManager.AssetBundlesPath, AssetBundleManager.AssetBundleFileName(asset.AssetUrl, CmMode));
                            var origineVersionFileName = Path.Combine(PathManager.AssetBundlesPath, Path.GetFileNameWithoutExtension(AssetBundleManager.AssetBundleFileName(asset.AssetUrl, CmMode)) + ".version");

                            if (File.Exists(originFileName))
                            {
                                await FileManager.MoveFileAsync(originFileName, destinationFileName);
                                File.WriteAllText(origineVersionFileName, asset.LatestVersion.ToString());

                                foreach (CalraToFileController item in m_Sources.Values.Where(x => x.Model.FileType == FileTypes.File))
                                {
                                    if (item.FileModel.AssetBundles.Value != null)
                                    {
                                        if (item.FileModel.AssetBundles.Value.Any(x => x.AssetUrl == asset.AssetUrl))
                                        {
                                            item.AssetBundleFileDownloaded();
                                        }
                                    }
                                }
                            }
                        },
                        OnDownloadPaused = () => fileController.SetFileState(FileStates.PAUSED)
                    };

                    if (!m_PreparedDownloadQueue.Any(x => x.FileUrl == assetDownloadModel.FileUrl))
                    {
                        m_PreparedDownloadQueue.Enqueue(assetDownloadModel);
                        asset.DownloadedSize.Value = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the subtree and queues a background download for each folder whose background
        /// requests sync; its callback calls BackgroundDownloaded on that folder. These entries are
        /// added without checking the queue for an equal URL.
        /// </summary>
        private void PrepareFolders(CalraToFolderController folder)
        {
            lock (m_ThreadLock)
            {
                if (folder.FolderModel.Background != null && folder.FolderModel.Background.IsRequestingSynchronization)
                {
                    var escapedBackgroundStorePath = UnityWebRequest.EscapeURL(folder.FolderModel.StorePath).Replace(" ", "%20");

                    var backgroundUrl = m_ApiManager.GetDirectoryBackgroundUrl(
                             1080,
                             folder.FolderModel.Store,
                             escapedBackgroundStorePath,
                             (int)folder.FolderModel.FileType);

                    var bacgroundDownloadModel = new DownloadFileModel(backgroundUrl, folder.FolderModel.Background.Path, "", false)
                    {
                        Authorized = true,
                        FileType = DownloadFileType.BACKGROUND,

                        Callback = () =>
                        {
                            folder.BackgroundDownloaded();
                        }
                    };

                    m_PreparedDownloadQueue.Enqueue(bacgroundDownloadModel);
                }
            }

            foreach (var item in folder.FolderModel.Children.Where(x => x.Model.FileType == FileTypes.Folder))
            {
                PrepareFolders(item as CalraToFolderController);
            }
        }

        /// <summary>
        /// Logs the count and hands the queue over without awaiting the download manager's task; a
        /// null queue is ignored.
        /// </summary>
        private void DownloadPreparedQueue(Queue<DownloadFileModel> preparedQueue)
        {
            if (preparedQueue == null)
            {
                return;
            }

            Debug.Log(string.Format("[CalraToFileManager]: Downloading {0} files.", preparedQueue.Count));

            m_DownloadManager.DownloadQueueAsync(preparedQueue);
        }

        /// <summary>
        /// Works only after a sync has created the queue. It builds entries for just the given
        /// controller's subtree and passes them to the download manager's paused-download path,
        /// then clears the queue.
        /// </summary>
        public void DownloadWhilePaused(BaseFileController fileController)
        {
            if (m_PreparedDownloadQueue == null)
            {
                return;
            }

            PrepareSyncQueue(fileController);

            Debug.Log(string.Format("[CalraToFileManager]: Downloading while paused {0} files.", m_PreparedDownloadQueue.Count));

            m_DownloadManager.DownloadQueueWhilePaused(m_PreparedDownloadQueue);

            m_PreparedDownloadQueue.Clear();
        }

        /// <summary>
        /// Returns the manager to its state before login. Resetting m_OfflineStorageInitialized
        /// makes the next SyncDataAsync reload the cached store and filters.
        /// </summary>
        public void Clear()
        {
            RootFolder = null;
            m_PreparedDownloadQueue = null;
            m_Store = null;
            m_Sources.Clear();
            m_CurrentFolderController.Clear();
            // The folder value is set to null after the controller's own Clear.
            m_CurrentFolderController.CurrentFolder.Value = null;
            m_AssetBundles = null;
            m_DownloadManager.StopAllDownloads();
            m_OfflineStorageInitialized = false;
        }

        /// <summary>
        /// The snapshot is stored as store.json in the active user's offline storages folder;
        /// LoadStoreAsync and GetFileInfoAsync read the same path.
        /// </summary>
        private async Task SaveStoreAsync(FileSystemDto store)
        {
            await FileManager.SaveJsonAsync(store, Path.Combine(PathManager.GetOfflineUserStoragesPath(m_UserManager.ActiveUser.LoginData.ID), "store.json"));
        }

        private async Task<FileSystemDto> LoadStoreAsync()
        {
            var filePath = Path.Combine(PathManager.GetOfflineUserStoragesPath(m_UserManager.ActiveUser.LoginData.ID), "store.json");

            return await FileManager.LoadJsonAsync<FileSystemDto>(filePath);
        }

        /// <summary>
        /// iOS maps to "ios" and Android to "android"; every other RuntimePlatform value maps to
        /// "standalone".
        /// </summary>
        public string GetBundlePlatformName(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                case RuntimePlatform.Android:
                    return "android";
                default:
                    return "standalone";
            }
        }

        /// <summary>
        /// Gives each file the bundles whose IdContentMetadata equals the file's Id, recursively. A
        /// file with no match gets an empty list rather than null. A null folder or null bundle
        /// list does nothing.
        /// </summary>
        private void InjectAssetBundles(CalraToFolderController folder, List<AssetBundleInfoModel> assetBundles)
        {
            if (assetBundles == null || folder == null)
            {
                return;
            }

            foreach (var item in folder.FolderModel.Children.Where(x => x.Model.FileType == FileTypes.File))
            {
                var file = item as CalraToFileController;

                file.FileModel.AssetBundles.Value = assetBundles.Where(x => x.IdContentMetadata == file.FileModel.Id).ToList();
            }

            foreach (var item in folder.FolderModel.Children.Where(x => x.Model.FileType == FileTypes.Folder))
            {
                InjectAssetBundles(item as CalraToFolderController, assetBundles);
            }
        }

        /// <summary>
        /// Merges by the pair (AssetUrl, IdContentMetadata). Matching entries are updated in place,
        /// new ones added and stale ones removed. Example: stored {A, B} and incoming {A', C}
        /// leaves {A updated from A', C}.
        /// </summary>
        private void UpdateAssetBundles(List<AssetBundleInfoModel> assetBundles)
        {
            lock (m_ThreadLock)
            {
                // The first call keeps the incoming list object itself as the merged list.
                if (m_AssetBundles == null)
                {
                    m_AssetBundles = assetBundles;
                }
                else
                {
                    foreach (var asset in assetBundles)
                    {
                        // Updating in place keeps the same objects that files' bundle lists may
                        // already reference.
                        var storedAsset = m_AssetBundles.FirstOrDefault(x => x.AssetUrl == asset.AssetUrl && x.IdContentMetadata == asset.IdContentMetadata);
                        if (storedAsset != null)
                        {
                            storedAsset.StorePath = asset.StorePath;
                            storedAsset.Size = asset.Size;
                            storedAsset.ContentVersion = asset.ContentVersion;
                            storedAsset.LatestVersion = asset.LatestVersion;
                        }
                        else
                        {
                            m_AssetBundles.Add(asset);
                        }
                    }

                    // Iterates a copy because items are removed from m_AssetBundles inside the
                    // loop.
                    foreach (var asset in m_AssetBundles.ToList())
                    {
                        if (!assetBundles.Any(x => x.AssetUrl == asset.AssetUrl && x.IdContentMetadata == asset.IdContentMetadata))
                        {
                            m_AssetBundles.Remove(asset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks Assets.json for the release set and Assets_DEV.json for the dev set, in the user's
        /// offline storages folder; SaveAssetBundlesAsync uses the same names.
        /// </summary>
        private async Task<List<AssetBundleInfoModel>> LoadAssetBundlesAsync(bool release)
        {
            var filePath = Path.Combine(PathManager.GetOfflineUserStoragesPath(m_UserManager.ActiveUser.LoginData.ID), release ? "Assets.json" : "Assets_DEV.json");

            return await Task.Run(() => {
                lock (m_ThreadLock)
                    return  FileManager.LoadJsonAsync<List<AssetBundleInfoModel>>(filePath);
            });
        }

        private async Task SaveAssetBundlesAsync(List<AssetBundleInfoModel> store, bool release)
        {
            var filePath = Path.Combine(PathManager.GetOfflineUserStoragesPath(m_UserManager.ActiveUser.LoginData.ID), release ? "Assets.json" : "Assets_DEV.json");

            await Task.Run(() => {
                lock (m_ThreadLock)
                    return FileManager.SaveJsonAsync(store, filePath);
            });
        }

        /// <summary>
        /// Toggles between pause and resume depending on the download manager's current state.
        /// </summary>
        public void PauseDownload()
        {
            if (!m_DownloadManager.IsPaused)
            {
                m_DownloadManager.PauseDownload();
            }
            else
            {
                m_DownloadManager.ResumeDownload();
            }
        }

        /// <summary>
        /// Turns off the on-demand flag for the file (or for every file under a folder), marks it
        /// IN_QUEUE and runs a sync so the Prepare methods can queue it.
        /// </summary>
        public async void DownloadOnDemandFileAsync(BaseFileController file)
        {
            SetOnDemandFileFilterAsync(file.Model, false);
            file.SetFileState(FileStates.IN_QUEUE);
            await SyncDataAsync();
        }

        /// <summary>
        /// Matches both the active user's login id and the file id; returns null when no filter
        /// exists.
        /// </summary>
        public OnDemandFilterModel GetLocalOnDemandFilter(CalraToFileModel file)
        {
            return m_OnDemandFilters.FirstOrDefault(x => x.UserId == m_UserManager.ActiveUser.LoginDataId && x.FileId == file.Id);
        }

        /// <summary>
        /// For a file, updates the existing filter in memory and in the database, or creates,
        /// stores and inserts a new one, then sets the model's flag. Any other model is treated as
        /// a folder and every child is processed recursively, with those calls not awaited.
        /// </summary>
        public async void SetOnDemandFileFilterAsync(BaseFileModel file, bool newOnDemand)
        {
            if (file.FileType == FileTypes.File)
            {
                var fileModel = file as CalraToFileModel;
                var currentOnDemandFilter = GetLocalOnDemandFilter(fileModel);
                if (currentOnDemandFilter != null)
                {
                    currentOnDemandFilter.OnDemand = newOnDemand;
                    await m_DbContext.UpdateAsync(currentOnDemandFilter);
                }
                else
                {
                    var newOnDemandFilter = new OnDemandFilterModel(fileModel.Id, fileModel.Name, newOnDemand, m_UserManager.ActiveUser.LoginDataId);
                    m_OnDemandFilters.Add(newOnDemandFilter);
                    await m_DbContext.InsertOnDemandFileFilterAsync(newOnDemandFilter);
                }
                // Set after the database call completes.
                fileModel.OnDemand = newOnDemand;
            }
            else
            {
                foreach (var subFile in (file as CalraToFolderModel).Children)
                {
                    SetOnDemandFileFilterAsync(subFile.Model, newOnDemand);
                }
            }
        }

        /// <summary>
        /// Only a resume (pause false) acts. It detaches itself, records a meeting from the open
        /// time until now, and clears the opened-file state.
        /// </summary>
        private void HandleOnApplicationPaused(object sender, bool pause)
        {
            if (!pause)
            {
                CalraToApp.Instance.OnApplicationPaused -= HandleOnApplicationPaused;
                CreatePresentationMeeting(m_OpenedFile, m_OpenedFileTime.Value);
                m_OpenedFile = null;
                m_OpenedFileTime = null;
            }
        }

        /// <summary>
        /// Duration is the whole number of seconds: opened at 10:00:00 and resumed at 10:02:30.7
        /// gives 150. Location is attached only when it can be read, and the device id falls back
        /// to -1.
        /// </summary>
        private void CreatePresentationMeeting(CalraToFileController file, DateTimeOffset startTime)
        {
            var end = DateTimeOffset.Now;

            var presentationMeeting = new PresentationMeeting()
            {
                IdContentMetadata = file.FileModel.Id,
                ContentVersion = file.FileModel.Version,
                FileName = file.FileModel.Name,
                Start = startTime,
                StartLocal = startTime.LocalDateTime,
                End = end,
                EndLocal = end.LocalDateTime,
                DurationInSeconds = (int)(end - startTime).TotalSeconds,
                DictionaryData = null,
                Location = m_LocationController.CanGetLocation() ? m_LocationController.GetLocationDto() : null,
                IDDevice = CalraToApp.AppSettings.Device.ID ?? -1,
            };

            m_MeetingsController.AddPresentationMeeting(presentationMeeting);
        }

        /// <summary>
        /// Passes the file's current version and preferred quality to the private overload.
        /// </summary>
        public void OpenPresentation(CalraToFileController file)
        {
            OpenPresentation(file, file.FileModel.Version, file.FileModel.PreferredQuality);
        }

        private void OpenPresentation(CalraToFileController file, int version, FileQualities quality)
        {
            // Stores the .aiv path and file details in PathManager; OpenViewerPresentation then
            // reads the current presentation values from there.
            PathManager.SetCurrentPresentation(Path.Combine(file.FileModel.Path, file.GetAivName()), file.FileModel.Name, file.FileModel.Id, file.FileModel.Version);

            if (FileSystem.IsPresentationFormat(file.FileModel.Extension))
            {
                OpenViewerPresentation(file);
            }
        }

        /// <summary>
        /// Finds the RenroRix object in the scene and logs an error if there is none. Otherwise it
        /// builds the viewer data from PathManager, the active user, the device and settings, sets
        /// the auto-close minutes, and shows the presentation.
        /// </summary>
        private void OpenViewerPresentation(CalraToFileController file)
        {
            if (!FileSystem.IsPresentationFormat(file.FileModel.Extension))
            {
                return;
            }

            var viewer = UnityEngine.Object.FindObjectOfType<global::RenroRix>();
            if (viewer == null)
            {
                Debug.LogError("CalraTo Viewer Conecctor is missing!!!");
                return;
            }

            // Meetings reported when the viewer closes are passed on to the meetings controller.
            var data = new PresentationViewerData()
            {
                MeetingStatisticsController = m_MeetingStatisticsController,
                PresentationPath = PathManager.CurrentPath,
                PresentaionFolderPath = PathManager.RootFolderPath,
                PresentationID = PathManager.SelectedPresentationId,
                PresentationVersion = PathManager.SelectedPresentationVersion,
                PresentationFileName = PathManager.SelectedPresentationName,
                CompanyID = m_UserManager.ActiveUser.LoginData.IdCompany,
                UserID = m_UserManager.ActiveUser.LoginData.ID,
                UserIsCM = m_UserManager.ActiveUser.IsContentMaker,
                CMEnabled = CmMode,
                OfflineUserPath = PathManager.GetOfflineUserPath(m_UserManager.ActiveUser.LoginData.ID),
                DeviceID = CalraToApp.AppSettings.Device?.ID ?? -1,
                MeetingID = 1,
                MeetingLocalID = 1,
                UseKioskMode = m_SettingsController.GetSetting("kiosk-use-kiosk").GetBool(),
                KioskPIN = m_SettingsController.GetSetting("kiosk-pin").GetString(),
                MaxAtlasesPrecentage = m_SettingsController.GetSetting("textures-number").GetInt(),
                AssetBundlesSize = file.FileModel.TotalAssetBundleSize,
                PresentationSize = file.FileModel.Size,
                
                OnClosePresentationMeeting = (d) => {
                    m_MeetingsController.AddPresentationMeetingsFromViewer(d);
                },

                OnOpenPresentationMeetingStatistics = () => {
                    Debug.Log("OPEN PRESENTATION MEETING");
                }
            };

            viewer.AutoCloseMeetingMinutes = m_SettingsController.GetSetting("automaticaly-close-meetings").GetInt();

            viewer.ShowPresentation(data);
        }

        /// <summary>
        /// A version of 0 or less logs an error and opens nothing. Otherwise it sets the current
        /// presentation and starts the XR experience with a new meeting stamped now, with zero ids
        /// and the active user as owner.
        /// </summary>
        public void OpenXrPresentation(CalraToFileController file)
        {
            if (file.FileModel.Version > 0)
            {
                PathManager.SetCurrentPresentation(Path.Combine(file.FileModel.Path, file.GetAivName()), file.FileModel.Name, file.FileModel.Id, file.FileModel.Version);

                var meeting = new PresentationMeeting()
                {
                    IdContentMetadata = file.FileModel.Id,
                    ContentVersion = file.FileModel.Version,
                    FileName = file.FileModel.Name,
                    IDDevice = CalraToApp.AppSettings.Device.ID ?? -1,
                    Start = DateTimeOffset.Now,
                    MeetingLocalDbId = 0,
                    Id = 0,
                    IdOwner = m_UserManager.ActiveUser.LoginDataId
                };

                 file.XRAssetController.OpenXrExperience(meeting);
            }
            else
            {
                Debug.LogError(file.FileModel.Name + " has no latest downloaded version.");
            }
        }

        /// <summary>
        /// Returns a folder's direct files first, then the files of each subfolder in child order,
        /// to any depth. A null folder gives null; a folder without files gives an empty list.
        /// </summary>
        public List<BaseFileController> GetAllFilesUnderFolder(CalraToFolderController folder)
        {
            if (folder == null)
            {
                return null;
            }

            var result = new List<BaseFileController>();

            foreach (var item
                in folder.FolderModel.Children
                    .Where(x => x.Model.FileType == FileTypes.File))
            {
                result.Add(item);
            }

            foreach (var item
                in folder.FolderModel.Children
                    .Where(x => x.Model.FileType == FileTypes.Folder))
            {
                result.AddRange(GetAllFilesUnderFolder(item as CalraToFolderController));
            }

            return result;
        }

        /// <summary>
        /// Reads store.json from disk instead of using m_Store, and finds the file by its path.
        /// Returns its id and version, with HighResolution if any conversion has that quality, or
        /// Default otherwise. Returns null when nothing is found.
        /// </summary>
        public async Task<FileInfoModel> GetFileInfoAsync(string path, string fileName)
        {
            var id = 0;
            var version = 0;
            var quality = FileQualities.Default;

            var store = await FileManager.LoadJsonAsync<FileSystemDto>(Path.Combine(PathManager.GetOfflineUserStoragesPath(m_UserManager.ActiveUser.LoginData.ID), "store.json"));
            // An empty or null path uses the file name alone; "Sales" and "deck.pdf" give
            // "Sales/deck.pdf".
            var file = FindFile(store, (string.IsNullOrEmpty(path) ? fileName : path + "/" + fileName));

            if (file == null)
            {
                return null;
            }

            id = file.Id;
            version = file.Version;

            foreach (var convertion in file.Convertions)
            {
                if (convertion.Quality == FileQualities.HighResolution)
                {
                    quality = FileQualities.HighResolution;
                }
            }

            return new FileInfoModel(id, version, quality);
        }

        /// <summary>
        /// Searches depth first, looking inside each subfolder before comparing that item's own
        /// path.
        /// </summary>
        private FileSystemDto FindFile(FileSystemDto folder, string path)
        {
            foreach(var item in folder.Items)
            {
                if (item.Type == FileTypes.Folder)
                {
                    var recursiveFile = FindFile(item, path);
                    if (recursiveFile != null)
                    {
                        return recursiveFile;
                    }
                }

                // A path match counts only if the item's id is a key in m_Sources and its
                // Presentation.json exists. When the key exists but the file does not, the search
                // stops with null; when the key is missing, the search goes on.
                if (item.Path == path)
                {
                    var sourceKey = item.Id.ToString();
                    if (m_Sources.ContainsKey(sourceKey)) {
                        // Both separator kinds are changed to the platform separator. Version 4
                        // checks "<Path>/4_0/Presentation.json".
                        if (File.Exists(Path.Combine(m_Sources[sourceKey].Model.Path.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar), Path.Combine(string.Format("{0}_0", item.Version), "Presentation.json"))))
                        {
                            return item;
                        }
                        
                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Disposing only resets state through Clear.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
