using System;

namespace SuperPowerXML.Model
{
	/// <summary>
	/// Slide show settings
	/// </summary>
	/// 
	public class PSlideShowSettings
	{
		/// <summary>
		/// Gets or Sets the advance mode for the slide show
		/// </summary>
		/// 
		public PSlideShowAdvanceMode AdvanceMode { get; set; }

		/// <summary>
		/// Gets or Sets the ending slide
		/// </summary>
		/// 
		public int EndingSlide { get; set; }

		/// <summary>
		/// Gets or Sets whether the slideshow loops endlessly 
		/// until stop is pressed
		/// </summary>
		public bool LoopUntilStopped { get; set; }

		/// <summary>
		/// Gets or Sets the range for the slides that are shown
		/// </summary>
		public PSlideShowRangeType RangeType { get; set; }

		/// <summary>
		/// Gets or Sets whether to show media while renlabexng
		/// </summary>
		/// 
		public bool ShowMediaControls { get; set; }

		/// <summary>
		/// Gets or Sets whether to show the presenter view in the slide show
		/// </summary>
		/// 
		public bool ShowPresenterView { get; set; }

		/// <summary>
		/// Gets or Sets the way to show the slide show
		/// </summary>
		/// 
		public PSlideShowType ShowType { get; set; }

		/// <summary>
		/// Gets or Sets whether to show the animation in the slide show
		/// </summary>
		/// 
		public bool ShowWithAnimation { get; set; }

		/// <summary>
		/// Gets or Sets whether to show the narration in the slide show
		/// </summary>
		/// 
		public bool ShowWithNarration { get; set; }

		/// <summary>
		/// Gets or Sets the name of the beginning slide in the slide show
		/// </summary>
		public string SlideShowName { get; set; }

		/// <summary>
		/// Gets or Sets the beginning slide in the slide show
		/// </summary>
		/// 
		public int StartingSlide { get; set; }
		/// <summary>
		/// Type of the advance mode
		/// </summary>
		public enum PSlideShowAdvanceMode
		{
			/// <summary>
			/// Numbering starts at 1, so ManualAdvance is 1, UseSlideTimings 2 and
			/// RehearseNewTimings 3. An unassigned AdvanceMode holds 0, which matches no member.
			/// </summary>
			SlideShowManualAdvance = 1,
			SlideShowUseSlideTimings,
			SlideShowRehearseNewTimings
		}

		/// <summary>
		/// Type of the slideshow range
		/// </summary>
		public enum PSlideShowRangeType
		{
			/// <summary>
			/// ShowAll is 1, ShowSlideRange 2 and ShowNamedSlideShow 3. A default RangeType of 0
			/// names none of them.
			/// </summary>
			ShowAll = 1,
			ShowSlideRange,
			ShowNamedSlideShow
		}
	
		/// <summary>
		/// How the slide show is presented to the user
		/// </summary>
		public enum PSlideShowType
		{
			/// <summary>
			/// The values are 1 to 4 in declaration order. Inserting or reordering members shifts
			/// the numbers of every later member, including stored ones.
			/// </summary>
			ShowTypeSpeaker = 1,
			ShowTypeWindow,
			ShowTypeKiosk,
			ShowTypeWindow2
		}
	}
}
