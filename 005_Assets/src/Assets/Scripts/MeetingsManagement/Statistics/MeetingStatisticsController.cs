/*
 * Records how presentations are viewed during a meeting and persists that through the database
 * context. StartPresentationMeeting creates and inserts the active PresentationMeeting and routes
 * data-binding value changes into per-key rows. CreatePresentationStatictic then logs each slide
 * action into an in-memory list and the database. ClosePresentationStatistics captures the bound
 * data, and ClosePresentationMeeting stamps the end time, attaches the collected statistics, saves
 * the meeting and resets the state. The last slide entry and the timestamps are static, so every
 * instance shares them.
 */
namespace CalraTo.MeetingsManagement.Statistics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DependencyInjectionFramework;
    using Data;
    using Data.Models.Data;
    using DataBinding;
    using FileManagement;
    using Shared;
    using MeetingsManagement.Models;
    using Newtonsoft.Json;
    using CalraTo.Shared;
    using UnityEngine;
    using Debug = UnityEngine.Debug;

    public class MeetingStatisticsController : BaseInjectingObject, IMeetingStatisticsController
    {
        /// <summary>
        /// Time.time of the most recent statistic, whatever its action.
        /// </summary>
        private static float m_LastStatistics;

        private CalraToDbContext m_CalraToDbContext { get; set; }

        private IMeetingsController m_MeetingsController { get; set; }

        private IPathManager m_PathManager { get; set; }

        /// <summary>
        /// Exposes closed presentation meetings as a non-generic collection, so readers must cast
        /// the items, as GetDataFromPresentationMeeting does.
        /// </summary>
        public ICollection PresentationMeetings => m_PresentationMeetings;
        private List<PresentationMeeting> m_PresentationMeetings { get; set; }

        /// <summary>
        /// Statistics gathered for the current presentation; they are copied into the meeting and
        /// cleared when it closes.
        /// </summary>
        private List<PresentationStatistics> m_Statistics { get; set; }

        public PresentationMeeting ActivePresentationMeeting { get; private set; }
        /// <summary>
        /// Time.time of the last Open action; a CloseOrLeaveSlide without a slide duration measures
        /// from here.
        /// </summary>
        private static float m_LastOpenStatistics { get; set; }
        /// <summary>
        /// The statistic created by the previous call; the next Leave or CloseOrLeaveSlide writes
        /// its slide duration back into this entry.
        /// </summary>
        private static PresentationStatistics m_PreviousSlide { get; set; }

        public MeetingStatisticsController()
        {
            m_PresentationMeetings = new List<PresentationMeeting>();
            m_Statistics = new List<PresentationStatistics>();
        }

        public override void InitializeDependencies()
        {
            this.InjectDependencies<CalraToDbContext, IMeetingsController, IPathManager>();
            m_CalraToDbContext = this.Dependencies<CalraToDbContext>();
            m_MeetingsController = this.Dependencies<IMeetingsController>();
            m_PathManager = this.Dependencies<IPathManager>();
        }

        /// <summary>
        /// Requires an active meeting from StartPresentationMeeting. The field is nulled at the
        /// end, so calling this again without a new start throws a NullReferenceException.
        /// </summary>
        public async Task ClosePresentationMeeting(string forcedEndTime = null)
        {
            var endTime = DateTimeOffset.Now;

            // An unparseable forcedEndTime falls back to the current time without any error.
            if (forcedEndTime != null)
            {
                if (DateTimeOffset.TryParse(forcedEndTime, out var parsedEndTime))
                {
                    endTime = parsedEndTime;
                }
            }

            // StartLocal is taken again from Start, whose getter already yields local time.
            ActivePresentationMeeting.StartLocal = ActivePresentationMeeting.Start.LocalDateTime;
            ActivePresentationMeeting.End = endTime;
            ActivePresentationMeeting.EndLocal = endTime.LocalDateTime;

            // The list is copied because m_Statistics is cleared below, so the meeting keeps its
            // own snapshot.
            ActivePresentationMeeting.PresentationStatistics = new List<PresentationStatistics>(m_Statistics);
            m_PresentationMeetings.Add(ActivePresentationMeeting);
            await m_CalraToDbContext.UpdatePresentationMeetingAsync(ActivePresentationMeeting);
            ActivePresentationMeeting = null;
            m_Statistics.Clear();
        }

        public void ClosePresentationStatistics(int furtherMostVisitedSlide, float currentSlideDuration,
            float presentationDuration)
        {
            // Logs a CloseOrLeaveSlide through the viewer's statistic manager, with durations
            // rounded to whole seconds by Mathf.RoundToInt, which rounds halves to even, e.g. 12.5
            // becomes 12.
            ViewerData.MeetingStatisticManager.CreatePresentationStatictic(
                PresentationStatisticsActionsEnum.CloseOrLeaveSlide,
                m_PathManager.SelectedPresentationId, m_PathManager.SelectedPresentationVersion, furtherMostVisitedSlide,
                Mathf.RoundToInt(currentSlideDuration),
                Mathf.RoundToInt(presentationDuration));

            // The exported binding data goes both to the meeting data manager and onto the active
            // meeting before the binding manager is cleared.
            var purgedDictionary = ViewerData.DataBindingManager.Exporter.GetData();
            ViewerData.MeetingDataManager.AddDictionaryData(purgedDictionary);
            ActivePresentationMeeting.DictionaryData = purgedDictionary;
            ViewerData.DataBindingManager.Clear();
        }

        /// <summary>
        /// Builds one statistic for the action, fills ShowedDuration according to the action,
        /// stores it, and keeps it as the previous slide for the next call.
        /// </summary>
        public void CreatePresentationStatictic(PresentationStatisticsActionsEnum action, int presentationId,
                int presentationVersion, int IDSlide = 1, int? slideDuration = null, int? presentationDuration = null)
        {
            try
            {
                Debug.Log("CreatePresentationStatictic: action=" + action + " idSlide=" + IDSlide + " presentationId=" +
                          presentationId + " presentationVersion=" + presentationVersion);

                if(action == PresentationStatisticsActionsEnum.Open)
                {
                    if(ViewerData.OnOpenPresentationMeetingStatistics != null)
                    {
                        ViewerData.OnOpenPresentationMeetingStatistics();
                    }
                }

                var presentaionStatistic = new PresentationStatistics();
                presentaionStatistic.Date = DateTimeOffset.Now;
                presentaionStatistic.Action = action;

                switch (action)
                {
                    case PresentationStatisticsActionsEnum.CloseOrLeaveSlide:
                        {
                            if (m_PreviousSlide != null)
                            {
                                m_PreviousSlide.ShowedDuration = slideDuration;
                            }

                            // Without a slide duration, the close entry counts whole seconds since
                            // the last Open, rounded up: opened at 10.2 and closed at 25.0 gives
                            // Ceiling(14.8) = 15.
                            if (slideDuration.HasValue == false)
                            {
                                presentaionStatistic.ShowedDuration =
                                    (int) Math.Ceiling(Time.time - m_LastOpenStatistics);
                            }
                            else
                            {
                                // With a slide duration, the close entry holds the sum of every
                                // Leave duration so far, and null durations add nothing: Leaves of
                                // 5, 8 and null give 13. The previous slide's duration was set
                                // just above, so when that entry is a Leave it is already in the
                                // sum.
                                var newDurationLeave = 0;

                                foreach (var statistic in m_Statistics)
                                {
                                    if (statistic.Action == PresentationStatisticsActionsEnum.Leave)
                                    {
                                        if (statistic.ShowedDuration.HasValue)
                                        {
                                            newDurationLeave += statistic.ShowedDuration.Value;
                                        }
                                    }
                                }

                                presentaionStatistic.ShowedDuration = newDurationLeave;
                            }
                            break;
                        }
                    // A Leave only completes the previous entry; its own duration stays null until
                    // the next Leave or close fills it.
                    case PresentationStatisticsActionsEnum.Leave:
                        {
                            if (m_PreviousSlide != null)
                            {
                                m_PreviousSlide.ShowedDuration = slideDuration;
                            }

                            break;
                        }
                    default:
                        break;
                }

                m_LastStatistics = Time.time;

                if(action == PresentationStatisticsActionsEnum.Open)
                {
                    m_LastOpenStatistics = Time.time;
                }

                // SlideNumber is 1 when the caller gives no slide.
                presentaionStatistic.SlideNumber = IDSlide;
                // AddPresentationStatistics is async void, so it is not awaited: the database
                // insert may still be running when this returns, and its exceptions never reach
                // the catch here.
                AddPresentationStatistics(presentaionStatistic);

                if(m_PreviousSlide != null)
                {
                    Debug.Log("PresentationStatistic: " + m_PreviousSlide.Action.ToString() + " (" +
                              m_PreviousSlide.SlideNumber + ") " + m_PreviousSlide.ShowedDuration + " s");
                }

                if (action != PresentationStatisticsActionsEnum.Leave)
                {
                    Debug.Log("PresentationStatistic: " + action.ToString() + " (" +
                              IDSlide + ") " + presentaionStatistic.ShowedDuration + " s");
                }



                // Open clears the chain, so the first action after it has no earlier entry to give
                // its duration to.
                if(action == PresentationStatisticsActionsEnum.Open)
                {
                    m_PreviousSlide = null;
                }
                else
                {
                    m_PreviousSlide = presentaionStatistic;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// async void, so callers can't await the insert. ActivePresentationMeeting is set before
        /// the insert starts, so statistics can be logged at once.
        /// </summary>
        public async void StartPresentationMeeting(int selectedPresentationId, int selectedPresentationVersion,
            string selectedPresentationName)
        {
            var presentationMeeting = new PresentationMeeting
            {
                IdContentMetadata = selectedPresentationId,
                IDDevice = ViewerData.DeviceID,
                ContentVersion = selectedPresentationVersion,
                FileName = selectedPresentationName,
                Start = DateTimeOffset.Now,
                StartLocal = DateTimeOffset.Now.LocalDateTime,
                MeetingLocalDbId = 0,
                Id = 0
            };

            ActivePresentationMeeting = presentationMeeting;

            await m_CalraToDbContext.InsertPresentationMeetingAsync(presentationMeeting, null);

            // If the binding manager already exists, its value changes are bound now; otherwise
            // the hookup waits for the creation event. The lambda reads LocalDbId each time a
            // value is set, not when the lambda is created.
            if (ViewerData.DataBindingManager != null)
            {
                ViewerData.DataBindingManager.OnValueSetted = (key, value) => UpdateDbValueAsync(key, value, presentationMeeting.LocalDbId);
            }
            else
            {
                DataBindingEvents.OnDataBindingManagerCreated += HandleOnDataBindingManagerCreated;
            }
        }
        private void HandleOnDataBindingManagerCreated()
        {
            // Unsubscribes first so the handler runs once. The lambda reads
            // ActivePresentationMeeting on every value change, so values go to whichever meeting
            // is active at that moment.
            DataBindingEvents.OnDataBindingManagerCreated -= HandleOnDataBindingManagerCreated;

            ViewerData.DataBindingManager.OnValueSetted = (key, value) => UpdateDbValueAsync(key, value, ActivePresentationMeeting.LocalDbId);
        }

        /// <summary>
        /// Upserts one key: it loads the meeting's data rows, updates the first row with a matching
        /// key, or inserts a new row. A null result from the load counts as no rows.
        /// </summary>
        private async void UpdateDbValueAsync(string key, string value, int presentationMeetingLocalId)
        {
            var datas = await m_CalraToDbContext.GetPresentationMeetingDataAsync(presentationMeetingLocalId);
            var data = datas?.FirstOrDefault(x => x.Key == key);

            if (data != null)
            {
                data.Value = value;
                await m_CalraToDbContext.UpdatePresentationMeetingDataAsync(data);
            }
            else
            {
                data = new PresentationMeetingDataModel
                {
                    PresentationMeetingLocalId = presentationMeetingLocalId,
                    Key = key,
                    Value = value
                };

                await m_CalraToDbContext.InsertPresentationMeetingDataAsync(data);
            }
        }

        public void ClearPresentationMeetings()
        {
            m_PresentationMeetings.Clear();
        }

        private async void AddPresentationStatistics(PresentationStatistics data)
        {
            try
            {
				// An entry already in the list is not added twice, but it is still inserted into
				// the database on every call.
				if (!m_Statistics.Contains(data))
				{
					m_Statistics.Add(data);
				}				

                // Needs an active meeting, since each row is tied to that meeting's LocalDbId.
                await m_CalraToDbContext.InsertPresentationMeetingStatisticsAsync(new PresentationMeetingsStatisticsDataModel(data, ActivePresentationMeeting.LocalDbId));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Finds the most recent closed meeting with the same content id and version as the active
        /// one. It returns true with that meeting's bound data, or an empty dictionary if it had
        /// none, and false when no such meeting exists. An active meeting is required.
        /// </summary>
        public bool GetDataFromPresentationMeeting(out IDictionary<string, string> data)
        {
	        data = new Dictionary<string, string>();
            var newList = new List<PresentationMeeting>();

            // Filters by type because PresentationMeetings is non-generic; anything that is not a
            // PresentationMeeting is skipped.
            foreach (var item in PresentationMeetings)
            {
	            if (item is PresentationMeeting meeting)
	            {
		            newList.Add(meeting);
	            }
            }

            if (PresentationMeetings != null)
            {	            
                var dataPresentationMeeting = newList
                .Where(x => x.IdContentMetadata == ActivePresentationMeeting.IdContentMetadata
                            && x.ContentVersion == ActivePresentationMeeting.ContentVersion).LastOrDefault();

                if (dataPresentationMeeting != null)
                {
                    data = dataPresentationMeeting.DictionaryData ?? new Dictionary<string, string>();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Always returns false with an empty dictionary.
        /// </summary>
        public bool GetDataFromSavedMeeting(out IDictionary<string, string> data)
        {
	        data = new Dictionary<string, string>();
	        return false;
        }
    }
}
