/*
 * Holds slide show settings: advance mode, slide range and named show, show type, and playback
 * flags. Each nested enum is numbered from 1.
 */
namespace SuperPowerXML.Model
{
    public class PSlideShowSettings
    {
        public PSlideShowSettings.PSlideShowAdvanceMode AdvanceMode { get; set; }

        public int EndingSlide { get; set; }

        public bool LoopUntilStopped { get; set; }

        public PSlideShowSettings.PSlideShowRangeType RangeType { get; set; }

        public bool ShowMediaControls { get; set; }

        public bool ShowPresenterView { get; set; }

        public PSlideShowSettings.PSlideShowType ShowType { get; set; }

        public bool ShowWithAnimation { get; set; }

        public bool ShowWithNarration { get; set; }

        public string SlideShowName { get; set; }

        public int StartingSlide { get; set; }

        /// <summary>
        /// A new settings object holds 0 in each enum property, which matches no named member until
        /// a value is assigned.
        /// </summary>
        public enum PSlideShowAdvanceMode
        {
            SlideShowManualAdvance = 1,
            SlideShowUseSlideTimings = 2,
            SlideShowRehearseNewTimings = 3
        }

        public enum PSlideShowRangeType
        {
            ShowAll = 1,
            ShowSlideRange = 2,
            ShowNamedSlideShow = 3
        }

        public enum PSlideShowType
        {
            ShowTypeSpeaker = 1,
            ShowTypeWindow = 2,
            ShowTypeKiosk = 3,
            ShowTypeWindow2 = 4
        }
    }
}
