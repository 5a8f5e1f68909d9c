/*
 * Actions that can be recorded for a slide or a presentation.
 */
namespace CalraTo.Shared
{
	public enum PresentationStatisticsActionsEnum
	{
		Open,
		Leave,
		CloseOrLeaveSlide,
		GoToSlide,
		CloseAction,
		/// <summary>
		/// Same value as Open, 0, so both names stand for one action.
		/// </summary>
		OpenPresentation = Open
	}
}
