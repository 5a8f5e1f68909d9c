/*
 * Keyboard debug hooks. Each frame, releasing P toggles between pausing and resuming the download
 * manager, and releasing S starts a data sync.
 */
using Newtonsoft.Json.Linq;
using CalraTo.DownloadManagement;
using CalraTo.SyncManagement;
using CalraTo.Utils;
using DependencyInjectionFramework;
using UnityEngine;
using UnityEngine.Networking;
using CalraTo.Http;

namespace CalraTo.Assets.Scripts.Temp
{
    public class PauseResumeDownload : BaseInjectingMonoBehaviour
    {
        #region DEPENDENCIES
        private IDownloadManager m_DownloadManager { get; set; }
        private ISyncManager m_SyncManager { get; set; }
        #endregion

        #region INITIALIZATION
        public override void InitializeDependencies()
        {
            InjectDependencies<IDownloadManager, ISyncManager>();
            m_DownloadManager = Dependencies<IDownloadManager>();
            m_SyncManager = Dependencies<ISyncManager>();
        }
        #endregion

        private void Update()
        {
            // Skips every frame until injection has supplied the download manager.
            if (m_DownloadManager == null)
                return;

            // GetKeyUp fires once per release, so holding P toggles only once.
            if (Input.GetKeyUp(KeyCode.P))
            {
                if (m_DownloadManager.IsPaused)
                    m_DownloadManager.ResumeDownload();
                else
                    m_DownloadManager.PauseDownload();
            }

            if (Input.GetKeyUp(KeyCode.S))
            {
                m_SyncManager.SyncData();
            }
        }
    }
}
