/*
 * One recorded action on a slide, with its time and an optional duration that may be null.
 */
namespace CalraTo.MeetingsManagement.Models
{
	using System;
	using Shared;

	public class PresentationStatistics
	{
		public int SlideNumber { get; set; }
		public PresentationStatisticsActionsEnum Action { get; set; }
		public DateTimeOffset Date { get; set; }
		public int? ShowedDuration { get; set; }
	}
}
