/*
 * Describes a motion path as a list of segments, each a move, line or curve with its own 2D
 * points, plus flags for reversal, relative coordinates and whether absolute positions have been
 * computed.
 */
using System;
using System.Collections.Generic;

namespace SuperPowerXML.Model
{
    public class PMotionPoints
    {
        public List<PMotionPointsSegment> MotionPointsSegments;
        public bool Reverse { get; set; }

        public PMotionPoints()
        {
            MotionPointsSegments = new List<PMotionPointsSegment>();
        }

        public bool AbsolutePositionsComputed { get; set; }
        public bool Relative { get; set; }
    }

    public class PMotionPointsSegment
    {
        public enum TypeEnum
        {
            MoveTo = 0,
            LineTo = 1,
            CurveTo = 2
        }

        public List<PVector2D> MotionPoints { get; set; }
        /// <summary>
        /// A public field that defaults to MoveTo when the parameterless constructor is used.
        /// </summary>
        public PMotionPointsSegment.TypeEnum Type = PMotionPointsSegment.TypeEnum.MoveTo;
        PMotionPointsSegment.TypeEnum typeEnum = PMotionPointsSegment.TypeEnum.MoveTo;

        public PMotionPointsSegment()
        {
            MotionPoints = new List<PVector2D>();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the point list exists before the type is
        /// set.
        /// </summary>
        public PMotionPointsSegment(PMotionPointsSegment.TypeEnum typeEnum)
            :this()
        {
            Type = typeEnum;
        }
    }
}
