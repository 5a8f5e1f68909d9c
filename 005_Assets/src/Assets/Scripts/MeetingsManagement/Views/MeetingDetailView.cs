/*
 * Shows the detail panel for one selected meeting: its title, local time range, description and a
 * list of presentation rows. The start and end rows for the meeting itself come before and after
 * that list. While a meeting is shown, the panel subscribes to the meeting's OnChanged event to
 * refresh the title and description. It invokes the caller's close callback when the panel is
 * closed or replaced by another meeting. Edit hands the same Meeting instance to EditMeetingView.
 */
using System;
using System.Collections.Generic;
using CalraTo.MeetingsManagement.Models;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.MeetingsManagement.Views
{
    public class MeetingDetailView : MonoBehaviour
    {
        [SerializeField] private Text m_MeetingTitle;
        [SerializeField] private Text m_MeetingTime;
        [SerializeField] private Text m_MeetingDescription;
        [SerializeField] private Transform m_DialogArrow;
        [SerializeField] private Button m_EditMeetingButton;
        [SerializeField] private Button m_CloseMeetingDetailButton;
        [SerializeField] private GameObject m_PresentationMeetingPrefab;
        [SerializeField] private Transform m_PresentationMeetingsContent;
        [SerializeField] private EditMeetingView m_EditMeeting;

        private Meeting m_Meeting;
        private Action m_OnCloseAction;

        private void Start()
        {
            this.m_EditMeetingButton.onClick.AddListener(() => { this.EditMeeting(); });
            this.m_CloseMeetingDetailButton.onClick.AddListener(() => { this.CloseMeetingDetail(); });
        }

        public void UpdateDetails(Transform targetTransform, Meeting meeting, Action onCloseCallback)
        {
            // The previous caller's callback runs before it is replaced, so switching meetings
            // notifies the old caller exactly as closing would.
            m_OnCloseAction?.Invoke();

            // Unsubscribing from the old meeting keeps a replaced meeting from refreshing this
            // panel. On the first call there is no old meeting, so this is skipped.
            if (m_Meeting != null)
                m_Meeting.OnChanged -= OnMeetingChanged;

            m_OnCloseAction = onCloseCallback;
            m_Meeting = meeting;

            m_Meeting.OnChanged += OnMeetingChanged;

            // A null or empty title is displayed as "Meeting".
            if (meeting.Title == null || meeting.Title == "")
                m_MeetingTitle.text = "Meeting";
            else
                m_MeetingTitle.text = meeting.Title;

            m_MeetingTime.text = meeting.StartLocal.ToShortTimeString() + " - " + meeting.EndLocal.ToShortTimeString();

            // A description containing only whitespace hides the text object entirely.
            if (meeting.Description != null && meeting.Description.Trim() != "")
            {
                m_MeetingDescription.gameObject.SetActive(true);
                var formattedDescription = meeting.Description;
                // "<br>" markers become newlines here. OnMeetingChanged sets the description
                // without this conversion.
                if (formattedDescription.Contains("<br>"))
                {
                    formattedDescription = formattedDescription.Replace("<br>", "\n");
                }
                m_MeetingDescription.text = formattedDescription;
            }
            else
                m_MeetingDescription.gameObject.SetActive(false);

            // DestroyImmediate removes each child at once, so childCount drops on every pass. A
            // deferred Destroy would leave the count unchanged and the loop would never end.
            if (m_PresentationMeetingsContent.childCount > 0)
            {
                do
                {
                    DestroyImmediate(m_PresentationMeetingsContent.GetChild(0).gameObject);
                } while (m_PresentationMeetingsContent.childCount > 0);
            }

            // Rows are created in order: one start row, one row per presentation meeting, then one
            // end row. For example, 3 presentation meetings produce 5 rows.
            var initialMeetingGo = Instantiate<GameObject>(m_PresentationMeetingPrefab, m_PresentationMeetingsContent);

            var initialMeetingView = initialMeetingGo.GetComponent<PresentationMeetingView>();
            initialMeetingView.Init(meeting, start: true);

            var meetings = meeting.PresentationMeetings as List<PresentationMeeting>;
            for (int i = 0; i < meetings.Count; i++)
            {
                var presentationMeeting = meetings[i];

                var presentationMeetingGo = Instantiate<GameObject>(m_PresentationMeetingPrefab, m_PresentationMeetingsContent);
                var presentationMeetingView = presentationMeetingGo.GetComponent<PresentationMeetingView>();
                presentationMeetingView.Init(presentationMeeting);
            }

            var finalMeetingGo = Instantiate<GameObject>(m_PresentationMeetingPrefab, m_PresentationMeetingsContent);
            var finalMeetingView = finalMeetingGo.GetComponent<PresentationMeetingView>();
            finalMeetingView.Init(meeting, start: false);
        }

        /// <summary>
        /// Runs when the meeting raises OnChanged, for example after an edit, and reapplies the
        /// same title and description rules used in UpdateDetails.
        /// </summary>
        private void OnMeetingChanged()
        {
            if (m_Meeting.Title == null || m_Meeting.Title == "")
                m_MeetingTitle.text = "Meeting";
            else
                m_MeetingTitle.text = m_Meeting.Title;

            if (m_Meeting.Description != null && m_Meeting.Description.Trim() != "")
            {
                m_MeetingDescription.gameObject.SetActive(true);
                m_MeetingDescription.text = m_Meeting.Description;
            }
            else
                m_MeetingDescription.gameObject.SetActive(false);
        }

        private void EditMeeting()
        {
            m_EditMeeting.Init(m_Meeting);
            m_EditMeeting.gameObject.SetActive(true);
        }

        public void CloseMeetingDetail()
        {
            // The callback is invoked before the panel is disabled, because OnDisable then clears
            // it.
            m_OnCloseAction?.Invoke();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Disabling releases the callback without invoking it and detaches from the current
        /// meeting.
        /// </summary>
        private void OnDisable()
        {
            m_OnCloseAction = null;
            m_Meeting.OnChanged -= OnMeetingChanged;
        }
    }
}
