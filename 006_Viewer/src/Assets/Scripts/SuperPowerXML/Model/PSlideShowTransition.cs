/*
 * Holds one slide's transition: advance on click (true by default) or on time, the advance time,
 * duration, effect and a hidden flag.
 */
namespace SuperPowerXML.Model
{
    public class PSlideShowTransition
    {
        private bool _advanceOnTime;

        /// <summary>
        /// Starts as true, while _advanceOnTime starts as false.
        /// </summary>
        private bool _advanceOnClick = true;

        public bool AdvanceOnClick
        {
            get
            {
                return this._advanceOnClick;
            }
            set
            {
                this._advanceOnClick = value;
            }
        }

        public bool AdvanceOnTime
        {
            get
            {
                return this._advanceOnTime;
            }
            set
            {
                this._advanceOnTime = value;
            }
        }

        public float AdvanceTime { get; set; }

        public float Duration { get; set; }

        public PTransitionEffect TransitionEffect { get; set; }

        public bool Hidden { get; set; }
    }
}
