/*
 * Shows one meeting as a list entry with its title, date and time range. Depending on its mode, a
 * click either starts a meeting from it or opens its detail panel. Init fills the labels once
 * dependencies are ready and subscribes to the meeting's OnChanged so title edits refresh the
 * label; OnDestroy removes that subscription. While the detail panel is open the entry stays
 * tinted, until the panel's close callback restores the base color.
 */
namespace CalraTo.MeetingsManagement.Views
{
	using System;
	using System.Globalization;
	using DependencyInjectionFramework;
	using Models;
	using UnityEngine;
	using UnityEngine.UI;
	using UserManagement;

	public class MeetingView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private Text m_Title = null;
        [SerializeField] private Text m_DayAndMonth = null;
        [SerializeField] private Text m_Year = null;
        [SerializeField] private Text m_Time = null;
        [SerializeField] private Button m_DetailButton = null;
        /// <summary>
        /// The Inspector value is replaced by Init's plannedMeeting argument.
        /// </summary>
        [SerializeField] private bool m_PlannedMeeting = false;
        [SerializeField] private Color m_SelectedColor;

        private IUserManager m_UserManager;
        private IMeetingsController m_MeetingsController;
        private MeetingsView m_MeetingsView;

        private Meeting m_Meeting;
        private Color m_BaseColor;
        private bool m_Selected;

        public override void InitializeDependencies()
        {
            this.InjectDependencies<IUserManager, IMeetingsController>();
            m_UserManager = this.Dependencies<IUserManager>();
            m_MeetingsController = this.Dependencies<IMeetingsController>();
        }

        private void Start()
        {
            m_MeetingsView = FindObjectOfType<MeetingsView>();
            // The base color is captured here so OnMeetingDetailClosed can restore it after
            // selection.
            m_BaseColor = GetComponent<Image>().color;
        }

        /// <summary>
        /// async void: it waits for dependency injection before using the user manager, so the
        /// labels fill in after the call returns.
        /// </summary>
        public async void Init(Meeting meeting, bool plannedMeeting = false)
        {
	        await this.WaitForInitialization();
	        // If injection has not set the field, the user manager is fetched directly.
	        if (m_UserManager == null)
	        {
                m_UserManager = this.Dependencies<IUserManager>();
            }

	        m_Meeting = meeting;
            // Each Init adds a subscription and a click listener, so calling it twice on one view
            // doubles both.
            m_Meeting.OnChanged += OnMeetingChanged;
	        m_PlannedMeeting = plannedMeeting;
            
            if (m_Meeting.Title == null || m_Meeting.Title == "")
            {
	            m_Title.text = "Meeting";
            }
            else
            {
	            m_Title.text = m_Meeting.Title;
            }

            // Month names follow the user's language and are cut to three letters, e.g. September
            // becomes Sep. Day, year and times follow the current culture.
            var cultureInfo = new CultureInfo(m_UserManager.ActiveUser.LanguageIso);
            var monthName = m_Meeting.StartLocal.ToString("MMMM", cultureInfo);
            var month = monthName.Length > 3 ? monthName.Substring(0, 3) : monthName;
            m_DayAndMonth.text = m_Meeting.StartLocal.Day + " " + month;
            m_Year.text = m_Meeting.StartLocal.ToString("yyyy");
            m_Time.text = m_Meeting.StartLocal.ToShortTimeString() + " - " +
                          m_Meeting.EndLocal.ToShortTimeString();

            if (m_PlannedMeeting)
            {
                m_DetailButton.onClick.AddListener(() => CreateMeetingFromPlanned());
            }
            else
            {
                m_DetailButton.onClick.AddListener(() => ShowMeetingDetail(gameObject));

                // Only non-planned meetings get the suffix. A CrmExport takes precedence, so
                // SalesforceExport is checked only when there is no CrmExport.
                if (meeting.CrmExport != null)
                {
                    if (!meeting.CrmExport.Completed)
                    {
                        m_Title.text += " (not completed)";
                    }
                }
                else if (meeting.SalesforceExport != null)
                {
                    if (!meeting.SalesforceExport.Completed)
                    {
                        m_Title.text += " (not completed)";
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites only the title, so the " (not completed)" suffix added in Init disappears after
        /// a change.
        /// </summary>
        private void OnMeetingChanged()
        {
            if (m_Meeting.Title == null || m_Meeting.Title == "")
            {
                m_Title.text = "Meeting";
            }
            else
            {
                m_Title.text = m_Meeting.Title;
            }
        }
        
        private void CreateMeetingFromPlanned()
        {
            m_MeetingsController.StartMeeting(m_Meeting);
        }

        private void ShowMeetingDetail(GameObject meetingObject)
        {
	        // Clicks are ignored while the entry is selected, so one entry opens at most one
	        // detail panel until the close callback resets the flag.
	        if (!m_Selected)
	        {
		        m_Selected = true;
                GetComponent<Image>().color = m_SelectedColor;
                m_MeetingsView?.ShowMeetingDetail(meetingObject, m_Meeting, OnMeetingDetailClosed);
            }
        }
        
        private void OnMeetingDetailClosed()
        {
	        m_Selected = false;
            GetComponent<Image>().color = m_BaseColor;
        }

        protected override void OnDestroy()
        {
            if (m_Meeting != null)
            {
                m_Meeting.OnChanged -= OnMeetingChanged;
            }
            base.OnDestroy();
        }
    }
}
