/*
 * Renders one row of a meeting's timeline. A presentation row shows the file name, a formatted
 * duration and the start time. A marker row shows the meeting's start or end with a localized
 * label and no duration.
 */
namespace CalraTo.MeetingsManagement.Views
{
    using System;
    using DependencyInjectionFramework;
    using LocalizationManagement;
    using Models;
    using UnityEngine;
    using UnityEngine.UI;

    public class PresentationMeetingView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private Image m_EventIcon = null;
        [SerializeField] private Sprite m_StartIcon = null;
        [SerializeField] private Sprite m_EndIcon = null;
        [SerializeField] private Sprite m_FileIcon = null;
        [SerializeField] private Text m_EventName = null;
        [SerializeField] private Text m_EventDuration = null;
        [SerializeField] private Text m_EventStartTime = null;

        private PresentationMeeting m_PresentationMeeting;
        private ILocalizationController m_LocalizationController;

        public override void InitializeDependencies()
        {
            this.InjectDependencies<ILocalizationController>();
            m_LocalizationController = this.Dependencies<ILocalizationController>();
        }

        public void Init(PresentationMeeting presentationMeeting)
        {
            m_PresentationMeeting = presentationMeeting;

            m_EventIcon.sprite = m_FileIcon;
            m_EventName.text = m_PresentationMeeting.File;
            m_EventDuration.text = GenerateDurationText(m_PresentationMeeting.DurationInSeconds);
            m_EventStartTime.text = m_PresentationMeeting.StartLocal.ToShortTimeString();
        }

        /// <summary>
        /// Picks the largest nonzero unit and lists every smaller one: 3725 s gives "1 h. 2 m. 5
        /// s.", 45 s gives "45 s.", and 90000 s gives "1 d. 1 h. 0 m. 0 s.".
        /// </summary>
        private string GenerateDurationText(int duration)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(duration);
            
            // TotalDays includes fractions, so any duration of 86400 s or more takes the day
            // format.
            if(timeSpan.TotalDays >= 1)
            {
                return string.Format("{0} d. {1} h. {2} m. {3} s.", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }
            else if(timeSpan.Hours > 0)
            {
                return string.Format("{0} h. {1} m. {2} s.", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }
            else if(timeSpan.Minutes > 0)
            {
                return string.Format("{0} m. {1} s.", timeSpan.Minutes, timeSpan.Seconds);
            }
            else
            {
                // Below a minute the raw second count is printed, which here equals
                // timeSpan.Seconds.
                return string.Format("{0} s.", duration);
            }
        }

        /// <summary>
        /// A start marker shows the meeting's start time, an end marker its end time.
        /// </summary>
        public void Init(Meeting meeting, bool start)
        {
            if(start)
            {
                m_EventIcon.sprite = m_StartIcon;
                m_EventName.text = m_LocalizationController.GetLocalizationText("txt_meeting_start");
                m_EventStartTime.text = meeting.StartLocal.ToShortTimeString();
            }   
            else
            {
                m_EventIcon.sprite = m_EndIcon;
                m_EventName.text = m_LocalizationController.GetLocalizationText("txt_meeting_end");
                m_EventStartTime.text = meeting.EndLocal.ToShortTimeString();

            }

            // The duration label is emptied because a marker has no length.
            m_EventDuration.text = "";
        }
    }
}
