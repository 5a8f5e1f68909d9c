/*
 * Shows an editable form for one meeting, and Init must run first because it stores the meeting
 * and copies its title, description, results and next steps into the inputs. Save compares each
 * input with the meeting and writes any differing text into that same Meeting object. It calls the
 * controller only when something changed, then hides the panel. Close hides the panel without
 * writing anything.
 */
using System.Collections.Generic;
using DependencyInjectionFramework;
using CalraTo.MeetingsManagement.Models;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.MeetingsManagement.Views
{
    public class EditMeetingView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private InputField m_MeetingTitle;
        [SerializeField] private InputField m_MeetingDescription;
        [SerializeField] private InputField m_MeetingResults;
        [SerializeField] private InputField m_MeetingNextSteps;
        [SerializeField] private Button m_BtnClose;
        [SerializeField] private Button m_BtnSave;

        private Meeting m_Meeting;
        private IMeetingsController m_MeetingsController;

        public override void InitializeDependencies()
        {
            InjectDependencies<IMeetingsController>();
            m_MeetingsController = Dependencies<IMeetingsController>();
        }

        private void Start()
        {
            this.m_BtnClose.onClick.AddListener(() =>
            {
                this.gameObject.SetActive(false);
            });

            this.m_BtnSave.onClick.AddListener(() =>
            {
                this.UpdateMeeting();
            });
        }

        public void Init(Meeting meeting)
        {
            // The same Meeting instance is kept, not a copy, so saving changes the caller's object
            // directly.
            this.m_Meeting = meeting;

            this.m_MeetingTitle.text = this.m_Meeting.Title;
            this.m_MeetingDescription.text = this.m_Meeting.Description;
            this.m_MeetingResults.text = this.m_Meeting.Results;
            this.m_MeetingNextSteps.text = this.m_Meeting.NextSteps;
        }

        private async void UpdateMeeting()
        {
            // Only the count of this dictionary is read. The controller receives the whole
            // meeting, not these key/value pairs.
            var parameters = new Dictionary<string, object>();

            if (this.m_MeetingTitle.text != this.m_Meeting.Title)
            {
                // The Meeting is updated before the awaited controller call, so its new values
                // stay in memory even if that call fails.
                this.m_Meeting.Title = this.m_MeetingTitle.text;
                parameters.Add("Title", this.m_Meeting.Title);
            }

            if (this.m_MeetingDescription.text != this.m_Meeting.Description)
            {
                this.m_Meeting.Description = this.m_MeetingDescription.text;
                parameters.Add("Description", this.m_Meeting.Description);
            }

            if (this.m_MeetingNextSteps.text != this.m_Meeting.NextSteps)
            {
                this.m_Meeting.NextSteps = this.m_MeetingNextSteps.text;
                parameters.Add("NextSteps", this.m_Meeting.NextSteps);
            }

            if (this.m_MeetingResults.text != this.m_Meeting.Results)
            {
                this.m_Meeting.Results = this.m_MeetingResults.text;
                parameters.Add("Results", this.m_Meeting.Results);
            }

            // Example: if only the description was edited, the count is 1 and UpdateMeeting runs.
            // If nothing was edited, the count is 0 and the panel just closes.
            if (parameters.Count > 0)
                await this.m_MeetingsController.UpdateMeeting(this.m_Meeting);

            this.gameObject.SetActive(false);
        }
    }
}
