/*
 * Shows the current sync and download status as an icon sprite with localized text, and makes a
 * button act as the sync control. The injected HTTP service, download manager and sync manager
 * provide online, download and sync status. Their events, plus the download manager's observable
 * state, choose one of five displays: error, syncing, completed, paused, or downloading with a
 * percentage. Most handlers check online status first, so while offline those events leave the
 * error display in place. InitializeDependencies must run before OnInitialized, which calls Init
 * to set the first display and subscribe; OnDestroy removes the same subscriptions.
 */
using DependencyInjectionFramework;
using CalraTo.DownloadManagement;
using CalraTo.DownloadManagement.Models;
using CalraTo.Http;
using CalraTo.LocalizationManagement;
using CalraTo.SyncManagement;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.FileManagement.CalraToFiles.Views
{
    public class CalraToSyncInfoView : BaseInjectingMonoBehaviour
    {
        /// <summary>
        /// Last download-manager state seen; incoming values are compared with it so a repeated
        /// notification of the same state does nothing.
        /// </summary>
        private DownloadManagerState m_DownloadManagerState { get; set; }

        [SerializeField]
        private Text m_TxtState = null;
        [SerializeField]
        private Image m_ImgIcon = null;
        [SerializeField]
        private Sprite m_UpToDateSprite = null;
        [SerializeField]
        private Sprite m_SyncingSprite = null;
        [SerializeField]
        private Sprite m_SyncErrorSprite = null;
        [SerializeField]
        private Sprite m_SyncPausedSprite = null;
        [SerializeField]
        private Sprite m_DownloadingSprite = null;
        [SerializeField]
        private Button m_BtnSync = null;

        private ILocalizationController m_LocalizationController;
        private Interfaces.ICalraToFileManager m_SolviviaFileManager;
        private IDownloadManager m_DownloadManager;
        private IHttpService m_HttpService;
        private ISyncManager m_SyncManager;
        private IPingToServerController m_PingToServerController;

        /// <summary>
        /// Set true by the syncing display and false by the error, paused and completed displays;
        /// the button reads it to refuse pausing while a download runs in the paused state.
        /// </summary>
        private bool m_Downloading = false;

        public override void InitializeDependencies()
        {
            base.InjectDependencies<
                ILocalizationController,
                IDownloadManager,
                IHttpService,
                ISyncManager,
                Interfaces.ICalraToFileManager,
                IPingToServerController>();

            this.m_LocalizationController = base.Dependencies<ILocalizationController>();
            this.m_DownloadManager = Dependencies<IDownloadManager>();
            this.m_HttpService = Dependencies<IHttpService>();
            this.m_SyncManager = Dependencies<ISyncManager>();
            this.m_SolviviaFileManager = Dependencies<Interfaces.ICalraToFileManager>();
            this.m_PingToServerController = Dependencies<IPingToServerController>();
        }

        public override void OnInitialized()
        {
            Init();

            HttpService.OnOnlineStatusChanged += HandleOnOnlineStatusChanged;

            this.m_DownloadManager.OnDownloadCompleted += HandleOnDownloadCompleted;
            this.m_DownloadManager.OnDownloadProgressChanged += HandleOnDownloadProgressChanged;
            this.m_DownloadManager.OnDownloadPaused += HandleOnDownloadPaused;
            this.m_DownloadManager.OnDownloadWhilePausedCompleted += HandleOnDownloadWhilePausedCompleted;

            SyncManager.OnSyncChanged += HandleOnSyncChanged;
        }

        private void Init()
        {
            // First display: the error state when offline, otherwise paused or syncing depending
            // on the download manager.
            if (this.m_HttpService.IsOnline)
            {
                if (this.m_DownloadManager.IsPaused) OnSyncPaused();
                else OnSyncStarted();
            }
            else OnSyncError();

            m_BtnSync.onClick.AddListener(() => OnSyncButtonClick());
            // Subscribing before the state is read means a change arriving between the two steps
            // still reaches the handler below.
            m_DownloadManager.DownloadManagerState.OnValueChanged += Handle_DownloadManagerState_OnValueChanged;
            m_DownloadManagerState = m_DownloadManager.DownloadManagerState.Value;
            Handle_DownloadManagerState_OnValueChanged(null, m_DownloadManagerState);
        }

        void Handle_DownloadManagerState_OnValueChanged(object sender, DownloadManagerState e)
        {
            if (m_DownloadManagerState != e)
            {
                m_DownloadManagerState = e;
                // Only the thumbnail and background states refresh from here, and their branches
                // in the progress handler never read the event args, so the null args are never
                // dereferenced.
                if (m_DownloadManagerState == DownloadManagerState.DOWNLOADING_THUMBNAIL
                    || m_DownloadManagerState == DownloadManagerState.DOWNLOADING_BACKGROUND)
                {
                    HandleOnDownloadProgressChanged(null, null);
                }
            }
        }

        public void ChangeColor(Color newColor)
        {
            m_TxtState.color = newColor;
            m_ImgIcon.color = newColor;
        }

        /// <summary>
        /// Decision order: offline pings the server manually; a running download calls
        /// PauseDownload unless it is a paused-state download, which only logs; a paused idle
        /// manager also calls PauseDownload; otherwise a sync is started.
        /// </summary>
        private async void OnSyncButtonClick()
        {
            if (this.m_HttpService.IsOnline)
            {
                if (this.m_DownloadManager.IsDownloading)
                {
                    if (this.m_DownloadManager.IsPaused && m_Downloading)
                        Debug.LogWarning("You can't pause download when downloading file while paused!!!");
                    else this.m_SolviviaFileManager.PauseDownload();
                }
                else if (this.m_DownloadManager.IsPaused) this.m_SolviviaFileManager.PauseDownload();
                else this.m_SyncManager.SyncData();
            }
            else await this.m_PingToServerController.PingToServerManually();
        }

        private void HandleOnDownloadWhilePausedCompleted()
        {
            OnSyncPaused();
        }

        private void HandleOnDownloadPaused(object sender, bool isPaused)
        {
            if (this.m_HttpService.IsOnline)
            {
                if (isPaused) OnSyncPaused();
                else OnSyncStarted();
            }
        }

        /// <summary>
        /// Coming online starts a sync instead of changing the display; the display is left to the
        /// sync and download events.
        /// </summary>
        private void HandleOnOnlineStatusChanged(object sender, bool isOnline)
        {
            if (isOnline) this.m_SyncManager.SyncData();
            else OnSyncError();
        }

        /// <summary>
        /// Progress 0.456 gives "(46%)" because ToString("0") rounds, and " - P" is appended while
        /// paused. Thumbnail and background states show the processing text without a percentage,
        /// and any other state falls back to the syncing display.
        /// </summary>
        private void HandleOnDownloadProgressChanged(object sender, DownloadProgressEventArgs e)
        {
            if (this.m_HttpService.IsOnline)
            {
                if (m_DownloadManagerState == DownloadManagerState.DOWNLOADING_FILE)
                {
                    if (m_ImgIcon.sprite != m_DownloadingSprite)
                    {
                        m_ImgIcon.sprite = m_DownloadingSprite;
                    }
                    m_TxtState.text = this.m_LocalizationController.GetLocalizationText("txt_sync_downloading") + " (" + (e.Progress * 100).ToString("0") + "%)";
                    if (m_DownloadManager.IsPaused)
                    {
                        m_TxtState.text += " - P";
                    }
                }
                else if (m_DownloadManagerState == DownloadManagerState.DOWNLOADING_THUMBNAIL)
                {
                    if (m_ImgIcon.sprite != m_DownloadingSprite)
                    {
                        m_ImgIcon.sprite = m_DownloadingSprite;
                    }
                    m_TxtState.text = this.m_LocalizationController.GetLocalizationText("txt_sync_processing");
                }
                else if (m_DownloadManagerState == DownloadManagerState.DOWNLOADING_BACKGROUND)
                {
                    if (m_ImgIcon.sprite != m_DownloadingSprite)
                    {
                        m_ImgIcon.sprite = m_DownloadingSprite;
                    }
                    m_TxtState.text = this.m_LocalizationController.GetLocalizationText("txt_sync_processing");
                }
                else
                {
                    OnSyncStarted();
                }
            }
        }

        private void HandleOnDownloadCompleted(object sender, System.EventArgs e)
        {
            if (this.m_HttpService.IsOnline)
            {
                // A finished download shows completed only when no sync is still running.
                if (this.m_SyncManager.IsSyncing()) OnSyncStarted();
                else OnSyncCompleted();

            }
        }

        private void HandleOnSyncChanged(object sender, bool syncing)
        {
            if (this.m_HttpService.IsOnline)
            {
                // When syncing stops, the sync manager is asked again before completed is shown.
                if (syncing) OnSyncStarted();
                else if (!this.m_SyncManager.IsSyncing()) OnSyncCompleted();
            }
            else OnSyncError();
        }

        private void OnSyncError()
        {
            m_Downloading = false;
            m_ImgIcon.sprite = m_SyncErrorSprite;
            m_TxtState.text = this.m_LocalizationController.GetLocalizationText("txt_sync_error");
        }

        private void OnSyncStarted()
        {
            m_Downloading = true;
            m_ImgIcon.sprite = m_SyncingSprite;
            m_TxtState.text = this.m_LocalizationController.GetLocalizationText("txt_sync_syncing");
        }

        private void OnSyncCompleted()
        {
            // Keeps the current display while a download is active, so a sync that ends
            // mid-download does not show up to date.
            if (!this.m_DownloadManager.IsDownloading)
            {
                m_Downloading = false;
                m_ImgIcon.sprite = m_UpToDateSprite;
                m_TxtState.text = this.m_LocalizationController.GetLocalizationText("txt_sync_completed");
            }
        }

        private void OnSyncPaused()
        {
            m_Downloading = false;
            m_ImgIcon.sprite = m_SyncPausedSprite;
            m_TxtState.text = this.m_LocalizationController.GetLocalizationText("txt_sync_paused");
        }

        /// <summary>
        /// Removes every subscription made in OnInitialized and Init; the online-status and
        /// sync-changed events are reached through the type, so leaving them subscribed would keep
        /// this destroyed view referenced and called.
        /// </summary>
        protected override void OnDestroy()
        {
            HttpService.OnOnlineStatusChanged -= HandleOnOnlineStatusChanged;

            this.m_DownloadManager.OnDownloadCompleted -= HandleOnDownloadCompleted;
            this.m_DownloadManager.OnDownloadProgressChanged -= HandleOnDownloadProgressChanged;
            this.m_DownloadManager.OnDownloadPaused -= HandleOnDownloadPaused;
            this.m_DownloadManager.OnDownloadWhilePausedCompleted -= HandleOnDownloadWhilePausedCompleted;

            SyncManager.OnSyncChanged -= HandleOnSyncChanged;

            m_DownloadManager.DownloadManagerState.OnValueChanged -= Handle_DownloadManagerState_OnValueChanged;

            base.OnDestroy();
        }
    }
}
