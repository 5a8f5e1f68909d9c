/*
 * sqlite-net row for one presentation statistics entry, tied to a presentation meeting by its
 * local id, with conversion to and from PresentationStatistics.
 */
using System;
using CalraTo.Data.Attributes;
using CalraTo.MeetingsManagement.Models;
using CalraTo.Shared;
using SQLite;

namespace CalraTo.Data.Models.Data
{
    [CalraToDbTable("PresentationMeetingStatistics")]
    public class PresentationMeetingsStatisticsDataModel
    {
        [PrimaryKey, AutoIncrement]
        public int LocalDbId { get; set; }
        public int PresentationMeetingLocalId { get; set; }
        public int SlideNumber { get; set; }
        public PresentationStatisticsActionsEnum Action { get; set; }
        public DateTimeOffset Date { get; set; }
        public int ShowedDuration { get; set; }

        /// <summary>
        /// Parameterless constructor for sqlite-net, which creates rows this way when reading.
        /// </summary>
        public PresentationMeetingsStatisticsDataModel()
        {
        }

        public PresentationMeetingsStatisticsDataModel(PresentationStatistics statistics, int presentationMeetingLocalId)
        {
            SlideNumber = statistics.SlideNumber;
            Action = statistics.Action;
            Date = statistics.Date;
            // A null duration is stored as 0, so a round trip turns null into 0.
            ShowedDuration = statistics.ShowedDuration ?? default(int);
            PresentationMeetingLocalId = presentationMeetingLocalId;
        }

        /// <summary>
        /// Row ids are not carried back. Only the statistic's own fields are.
        /// </summary>
        public PresentationStatistics ToPresentationStatistics()
        {
            return new PresentationStatistics()
            {
                Action = Action,
                Date = Date,
                ShowedDuration = ShowedDuration,
                SlideNumber = SlideNumber
            };
        }
    }
}
