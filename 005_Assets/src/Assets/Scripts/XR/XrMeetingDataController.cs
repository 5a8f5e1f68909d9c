/*
 * Builds and saves a presentation meeting record when an XR experience ends. It is created with
 * the experience's start time and waits for its injected meetings, location and path services. It
 * then fills the PresentationMeeting from the viewer data with start, end, duration and location,
 * and passes it to the meetings controller.
 */
using System;
using DependencyInjectionFramework;
using CalraTo.FileManagement;
using CalraTo.LocationManagement;
using CalraTo.LocationManagement.Models;
using CalraTo.MeetingsManagement;
using CalraTo.MeetingsManagement.Models;
using CalraTo.XR.Viewer;

namespace CalraTo.XR
{
    /// <summary>
    /// Controls and creates information about meeting.
    /// </summary>
    public class XrMeetingDataController : BaseInjectingObject
    {
        private DateTimeOffset m_StartTime { get; set; }
        private IMeetingsController m_MeetingsController { get; set; }
        private ILocationController m_LocationController { get; set; }
        private IPathManager m_PathManager { get; set; }

        /// <inheritdoc/>
        public override void InitializeDependencies()
        {
            InjectDependencies<IPathManager, IMeetingsController, ILocationController>();
            m_PathManager = Dependencies<IPathManager>();
            m_MeetingsController = Dependencies<IMeetingsController>();
            m_LocationController = Dependencies<ILocationController>();
        }

        public XrMeetingDataController(DateTimeOffset startTime)
        {
            m_StartTime = startTime;
        }

        /// <summary>
        /// Creates, gathers all data related to presentation and finally saves them in the database.
        /// </summary>
        public async void CreatePresentationMeeting(XRViewerData data,string forcedEndTime = null)
        {
            // The injected controllers are used below, so this waits for dependency injection to
            // finish before touching them.
            await WaitForInitialization();

            var start = m_StartTime;
            var end = DateTimeOffset.Now;
            if (start == end)
            {
                end = DateTimeOffset.Now;
            }
            // A forced end time replaces the current time only if it parses, and an unparsable
            // string leaves the end at the current time.
            if (forcedEndTime != null && DateTimeOffset.TryParse(forcedEndTime, out DateTimeOffset endTime))
            {
                end = endTime;
            }
            
            var presentationMeeting = data.PresentationMeetingData;
            presentationMeeting.Start = start;
            presentationMeeting.StartLocal = start.LocalDateTime;
            presentationMeeting.End = end;
            presentationMeeting.EndLocal = end.LocalDateTime;
            // The duration counts whole seconds, truncated. For example, start 10:00:00 and end
            // 10:01:30.7 give 90, and a forced end before the start gives a negative value.
            presentationMeeting.DurationInSeconds = (int) (presentationMeeting.End - presentationMeeting.Start).TotalSeconds;
            // Location is left null when the location controller reports that it cannot get one.
            presentationMeeting.Location = m_LocationController.CanGetLocation() ? m_LocationController.GetLocationDto() : null;

            m_MeetingsController?.AddPresentationMeeting(presentationMeeting);

            // The stored start time is reset after saving, so a repeated call measures from the
            // default value rather than the old start.
            m_StartTime = default;
        }
    }
}
