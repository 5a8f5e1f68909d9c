/*
 * Lists meetings in two tabs, planned and history, and fills them page by page from the meetings
 * controller. OnInitialized loads a first batch of 10 meetings from the database, which CRM users
 * get split between planned and history, then builds the rows and picks a tab. It then subscribes
 * to the controller's update event, which rebuilds both lists. The same step starts the sync timer
 * after login, or runs a sync when arriving from "FilesScreen" while online. Load-more buttons
 * fetch further pages through GetMeetings, and the counters below decide when those buttons are
 * shown.
 */
using System;
using System.Collections.Generic;
using DependencyInjectionFramework;
using CalraTo.Http;
using CalraTo.MeetingsManagement.Models;
using CalraTo.SceneManagement;
using CalraTo.SyncManagement;
using CalraTo.UserManagement;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.MeetingsManagement.Views
{
    public class MeetingsView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private GameObject m_MeetingPrefab;

        [SerializeField] private GameObject m_LoadMoreButtonPrefab;

        [SerializeField] private GameObject m_PlannedMeetingsObject;
        [SerializeField] private Transform m_PlannedMeetingsContentObject;
        [SerializeField] private Button m_BtnHistoryOnPlannedMeetings;

        [SerializeField] private GameObject m_HistoryMeetingsObject;
        [SerializeField] private Transform m_HistoryMeetingsContentObject;
        [SerializeField] private Button m_BtnPlannedOnHistoryMeetings;

        [SerializeField] private MeetingDetailView m_MeetingDetail;
        [SerializeField] private Button m_BtnNewMeetingOnPlanned;
        [SerializeField] private Button m_BtnNewMeetingOnHistory;

        [SerializeField] private GameObject m_LoadingDialogObject;

        [SerializeField] private Button m_BtnLoadMorePlannedMeetings;
        [SerializeField] private Button m_BtnLoadMoreHistoryMeetings;

        /// <summary>
        /// The Loaded counters count rows actually built in each list. The ShouldBeLoaded counters
        /// hold the total requested so far, which is also the offset for the next page.
        /// </summary>
        private int m_LoadedPlannedMeetings;
        private int m_ShouldBeLoadedPlannedMeetings;
        private int m_LoadedHistoryMeetings;
        private int m_ShouldBeLoadedHistoryMeetings;

        /// <summary>
        /// Initial batch size. CRM users request half of it as planned meetings, and history
        /// receives the remainder.
        /// </summary>
        private int m_LoadedMeetingsAfterInit = 10;
        private int m_LoadMoreMeetingsCount = 5;

        private Action m_OnCloseCallback;

        private IMeetingsController m_MeetingsController;
        private ISyncManager m_SyncManager;
        private IUserManager m_UserManager;
        private ISceneManager m_SceneManager;
        private IHttpService m_HttpService;

        public override void InitializeDependencies()
        {
            InjectDependencies<IMeetingsController, ISyncManager, IUserManager, ISceneManager, IHttpService>();
            m_MeetingsController = Dependencies<IMeetingsController>();
            m_SyncManager = Dependencies<ISyncManager>();
            m_UserManager = Dependencies<IUserManager>();
            m_SceneManager = Dependencies<ISceneManager>();
            m_HttpService = Dependencies<IHttpService>();
        }

        public override async void OnInitialized()
        {
            var meetings = new List<Meeting>();

            if (m_UserManager.ActiveUser.LoginData.IsLoggedWithCrm)
            {
                m_BtnPlannedOnHistoryMeetings.gameObject.SetActive(true);

                // With a batch of 10, this is 10 / 2 = 5 planned meetings.
                m_ShouldBeLoadedPlannedMeetings = m_LoadedMeetingsAfterInit / 2;

                meetings.AddRange(await m_MeetingsController.GetDbMeetings(true, m_ShouldBeLoadedPlannedMeetings, 0));

                int loadedMeetings = meetings.Count;

                // History gets what planned left unused. For example, if 3 planned meetings come
                // back, history is asked for 10 - 3 = 7.
                m_ShouldBeLoadedHistoryMeetings = m_LoadedMeetingsAfterInit - loadedMeetings;

                meetings.AddRange(await m_MeetingsController.GetDbMeetings(false, m_ShouldBeLoadedHistoryMeetings, 0));
            }
            else
            {
                // Non-CRM users fetch only history, so the planned counters stay 0 and the planned
                // load-more button never appears.
                meetings.AddRange(await m_MeetingsController.GetDbMeetings(false, m_LoadedMeetingsAfterInit, 0));
                m_ShouldBeLoadedHistoryMeetings = m_LoadedMeetingsAfterInit;
            }

            if (meetings != null && meetings.Count > 0)
            {
                this.InitializeMeetings(meetings);

                // The planned tab is shown whenever at least one planned row was built. Otherwise
                // the history tab is shown.
                if (m_LoadedPlannedMeetings > 0)
                    this.ShowPlannedMeetings();
                else
                    this.ShowHistoryMeetings();
            }

            m_LoadingDialogObject.SetActive(false);
            // The subscription is made only after the initial rows exist, so an update event
            // rebuilds a populated view.
            m_MeetingsController.OnMeetingsUpdate += this.HandleOnMeetingsUpdate;

            if (m_SceneManager.GetPreviousScene() == "LoginScreen")
            {
                m_SyncManager.StartSyncTimer();
            }

            if (m_SceneManager.GetPreviousScene() == "FilesScreen" && m_HttpService.IsOnline)
            {
                m_SyncManager.SyncData();
            }
        }

        private void Start()
        {
            m_LoadingDialogObject.SetActive(true);
            m_BtnNewMeetingOnPlanned.onClick.AddListener(() => { this.CreateNewMeeting(); });
            m_BtnNewMeetingOnHistory.onClick.AddListener(() => { this.CreateNewMeeting(); });
            m_BtnHistoryOnPlannedMeetings.onClick.AddListener(() => { this.ShowHistoryMeetings(); });
            m_BtnPlannedOnHistoryMeetings.onClick.AddListener(() => { this.ShowPlannedMeetings(); });

            m_BtnLoadMorePlannedMeetings.onClick.AddListener(() => { this.LoadMoreMeetings(true); });
            m_BtnLoadMoreHistoryMeetings.onClick.AddListener(() => { this.LoadMoreMeetings(false); });
        }

        private async void LoadMoreMeetings(bool planned)
        {
            m_LoadingDialogObject.SetActive(true);

            List<Meeting> meetings;
            if (planned)
            {
                // The page offset is the total requested so far, and it grows by the page size
                // whatever the call returns. For example, after an initial 5 planned meetings,
                // this asks for 5 at offset 5, and the total becomes 10.
                meetings = await m_MeetingsController.GetMeetings(planned, m_LoadMoreMeetingsCount, m_ShouldBeLoadedPlannedMeetings);
                m_ShouldBeLoadedPlannedMeetings += m_LoadMoreMeetingsCount;
            }
            else
            {
                meetings = await m_MeetingsController.GetMeetings(planned, m_LoadMoreMeetingsCount, m_ShouldBeLoadedHistoryMeetings);
                m_ShouldBeLoadedHistoryMeetings += m_LoadMoreMeetingsCount;
            }

            if (meetings != null && meetings.Count > 0)
            {
                this.InitializeMeetings(meetings);
            }

            m_LoadingDialogObject.SetActive(false);
        }

        private void InitializeMeetings(List<Meeting> meetings, bool destroyPrevious = false)
        {
            // Both buttons are hidden and moved to the front, so new rows are appended after them.
            // The checks below move a button back to the end when it should be shown.
            m_BtnLoadMorePlannedMeetings.gameObject.SetActive(false);
            m_BtnLoadMorePlannedMeetings.transform.SetAsFirstSibling();

            m_BtnLoadMoreHistoryMeetings.gameObject.SetActive(false);
            m_BtnLoadMoreHistoryMeetings.transform.SetAsFirstSibling();

            // Rebuilding resets the built-row counts but leaves the requested totals unchanged.
            if (destroyPrevious)
            {
                this.DestroyMeetings(m_HistoryMeetingsContentObject);
                this.m_LoadedHistoryMeetings = 0;
                this.DestroyMeetings(m_PlannedMeetingsContentObject);
                this.m_LoadedPlannedMeetings = 0;
            }

            for (int i = 0; i < meetings.Count; i++)
            {
                var meeting = meetings[i];

                // Each meeting goes to a list according to IsPlanned, not according to which query
                // returned it.
                if (meeting.IsPlanned())
                {
                    var meetingObject = Instantiate<GameObject>(m_MeetingPrefab, m_PlannedMeetingsContentObject);
                    var meetingView = meetingObject.GetComponent<MeetingView>();
                    meetingView?.Init(meeting, true);
                    m_LoadedPlannedMeetings++;
                }
                else
                {
                    var meetingObject = Instantiate<GameObject>(m_MeetingPrefab, m_HistoryMeetingsContentObject);
                    var meetingView = meetingObject.GetComponent<MeetingView>();
                    meetingView?.Init(meeting, false);
                    m_LoadedHistoryMeetings++;
                }
            }

            // The button appears only when the built count equals the requested total. For
            // example, 5 requested and 5 built shows it, while 5 requested and 3 built hides it
            // because the end of the list was reached.
            if (m_ShouldBeLoadedPlannedMeetings > 0 && m_LoadedPlannedMeetings == m_ShouldBeLoadedPlannedMeetings)
            {
                m_BtnLoadMorePlannedMeetings.transform?.SetAsLastSibling();
                m_BtnLoadMorePlannedMeetings.gameObject?.SetActive(true);
            }
            else
            {
                m_BtnLoadMorePlannedMeetings.gameObject?.SetActive(false);
            }

            if (m_ShouldBeLoadedHistoryMeetings > 0 && m_LoadedHistoryMeetings == m_ShouldBeLoadedHistoryMeetings)
            {
                m_BtnLoadMoreHistoryMeetings.transform?.SetAsLastSibling();
                m_BtnLoadMoreHistoryMeetings.gameObject?.SetActive(true);
            }
            else
            {
                m_BtnLoadMoreHistoryMeetings.gameObject?.SetActive(false);
            }
        }

        private void ShowPlannedMeetings()
        {
            // Switching tabs closes any open detail panel, which also runs its close callback.
            this.m_MeetingDetail.CloseMeetingDetail();
            this.m_HistoryMeetingsObject.SetActive(false);
            this.m_PlannedMeetingsObject.SetActive(true);
        }

        private void ShowHistoryMeetings()
        {
            this.m_MeetingDetail.CloseMeetingDetail();
            this.m_PlannedMeetingsObject.SetActive(false);
            this.m_HistoryMeetingsObject.SetActive(true);
        }

        private void CreateNewMeeting()
        {
            m_MeetingsController.StartMeeting(null);
        }

        /// <summary>
        /// The detail panel is activated before UpdateDetails runs, so its content is set while it
        /// is visible.
        /// </summary>
        public void ShowMeetingDetail(GameObject selectedMeetingObject, Meeting meeting, Action onCloseCallback)
        {
            this.m_MeetingDetail.gameObject.SetActive(true);
            this.m_MeetingDetail.UpdateDetails(selectedMeetingObject.transform, meeting, onCloseCallback);
        }

        private void HandleOnMeetingsUpdate(object sender, List<Meeting> meetings)
        {
            // The detail panel is closed before the rebuild, because the rows it refers to are
            // about to be destroyed.
            this.m_MeetingDetail.CloseMeetingDetail();

            if (meetings != null && meetings.Count > 0)
            {
                this.InitializeMeetings(meetings, destroyPrevious: true);
            }

            this.m_LoadingDialogObject.SetActive(false);
        }

        /// <summary>
        /// The first two children of each list are kept. InitializeMeetings moves the load-more
        /// button to the front just before calling this, so that button is one of the kept two.
        /// DestroyImmediate makes childCount drop on each pass.
        /// </summary>
        private void DestroyMeetings(Transform parent)
        {
            if (parent.childCount > 2)
            {
                do
                {
                    DestroyImmediate(parent.GetChild(2).gameObject);
                } while(parent.childCount > 2);
            }
        }

        protected override void OnDestroy()
        {
            // Unsubscribing keeps the controller from calling into this view after it is
            // destroyed.
            m_MeetingsController.OnMeetingsUpdate -= this.HandleOnMeetingsUpdate;
            base.OnDestroy();
        }
    }
}
