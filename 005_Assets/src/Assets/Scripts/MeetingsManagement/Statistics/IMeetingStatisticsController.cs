/*
 * Contract for recording presentation meetings and their per-slide statistics and reading them
 * back. A meeting is started with the selected presentation, gets statistics added, and is then
 * closed.
 */
namespace CalraTo.Shared
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using MeetingsManagement.Models;

    public interface IMeetingStatisticsController
    {
        ICollection PresentationMeetings { get; }
        PresentationMeeting ActivePresentationMeeting { get; }

        Task ClosePresentationMeeting(string forcedEndTime = null);
        void ClosePresentationStatistics(int furtherMostVisitedSlide, float currentSlideDuration, float presentationDuration);
        /// <summary>
        /// IDSlide defaults to the first slide; the durations are optional.
        /// </summary>
        void CreatePresentationStatictic(PresentationStatisticsActionsEnum action, int presentationId,
            int presentationVersion, int IDSlide = 1, int? slideDuration = null, int? presentationDuration = null);
        void StartPresentationMeeting(int selectedPresentationId, int selectedPresentationVersion, string selectedPresentationName);
        void ClearPresentationMeetings();
        /// <summary>
        /// Returns whether data was found and hands it back through the out parameter.
        /// </summary>
        bool GetDataFromPresentationMeeting(out IDictionary<string, string> data);
        bool GetDataFromSavedMeeting(out IDictionary<string, string> data);
    }
}
