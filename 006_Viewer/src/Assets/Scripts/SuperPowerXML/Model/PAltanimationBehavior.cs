/*
 * Describes one animation behaviour: motion path, scale, rotation, timing, animation type and how
 * values accumulate or add. The enums use explicit integer values.
 */
using System;

namespace SuperPowerXML.Model
{
    public static class PathEffectRange
    {
        /// <summary>
        /// These bounds are the integer values of two AnimEffect members. They are static but not
        /// readonly, so they can be reassigned at runtime.
        /// </summary>
        public static int FirstAnimation = (int)AnimEffect.msoAnimEffectPathCircle;
        public static int LastAnimation = (int)AnimEffect.msoAnimEffectPathRight;
    }

    public class PAnimationBehavior
    {
        public PMotionPoints MotionPoints { get; set; }
        public PAnimAccumulate Accumulate { get; set; }
        public PAnimAdditive Additive { get; set; }
        public PScaleEffect ScaleEffect { get; set; }
        public PRotationEffect RotationEffect { get; set; }
        public PTiming Timing { get; set; }
        public PAnimType Type { get; set; }
        
        public enum PAnimAccumulate
        {
            msoAnimAccumulateNone = 1,
            msoAnimAccumulateAlways = 2
        }

        public enum PAnimAdditive
        {
            msoAnimAdditiveAddBase = 1,
            msoAnimAdditiveAddSum = 2
        }

        /// <summary>
        /// Members have explicit values, including -2 for the mixed case; a new instance defaults
        /// to msoAnimTypeNone (0).
        /// </summary>
        public enum PAnimType
        {
            msoAnimTypeMixed = -2,
            msoAnimTypeNone = 0,
            msoAnimTypeMotion = 1,
            msoAnimTypeColor = 2,
            msoAnimTypeScale = 3,
            msoAnimTypeRotation = 4,
            msoAnimTypeProperty = 5,
            msoAnimTypeCommand = 6,
            msoAnimTypeFilter = 7,
            msoAnimTypeSet = 8
        }
    }
}
