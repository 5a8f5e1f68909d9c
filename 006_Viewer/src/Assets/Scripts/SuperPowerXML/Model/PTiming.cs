/*
 * Timing settings for an animation: duration, speed, repeat, acceleration, bounce and smoothing,
 * trigger type and delay, and restart mode. The enums carry explicit integer values.
 */
namespace SuperPowerXML.Model
{
    public class PTiming
    {
        public float Accelerate { get; set; }
        public bool AutoReverse { get; set; }
        public bool BounceEnd { get; set; }
        public float BounceEndIntensity { get; set; }
        public float Decelerate { get; set; }
        public float Duration { get; set; }
        public int RepeatCount { get; set; }
        public float RepeatDuration { get; set; }
        /// <summary>
        /// PAnimEffectRestart has no member with value 0, so a new PTiming holds an unnamed value
        /// here until it is set.
        /// </summary>
        public PTiming.PAnimEffectRestart Restart { get; set; }
        public bool RewindAtEnd { get; set; }
        public bool SmoothEnd { get; set; }
        public bool SmoothStart { get; set; }
        public float Speed { get; set; }
        public string TriggerBookmark { get; set; }
        public float TriggerDelayTime { get; set; }
        /// <summary>
        /// Defaults to msoAnimTriggerNone (0).
        /// </summary>
        public PAnimTriggerType TriggerType { get; set; }
        
        public enum PAnimTriggerType
        {
            msoAnimTriggerMixed = -1,
            msoAnimTriggerNone = 0,
            msoAnimTriggerOnPageClick = 1,
            msoAnimTriggerWithPrevious = 2,
            msoAnimTriggerAfterPrevious = 3,
            msoAnimTriggerOnShapeClick = 4,
            msoAnimTriggerOnMediaBookmark = 5
        }

        public enum PAnimEffectRestart
        {
            msoAnimEffectRestartAlways = 1,
            msoAnimEffectRestartWhenOff = 2,
            msoAnimEffectRestartNever = 3
        }
    }
}
