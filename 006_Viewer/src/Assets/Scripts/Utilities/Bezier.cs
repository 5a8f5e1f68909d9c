/*
 * Converts a sequence of motion path segments into lists of Bezier control points. Each MoveTo
 * starts a new Bezier, and LineTo and CurveTo append points to the current one. The end of the
 * previous segment is kept in lastPoint so the next segment can repeat it as its start. Results go
 * into a lazily created Beziers list that stays on the VMLToBezier instance, so repeated calls
 * keep adding to the same list.
 */
using System.Collections.Generic;
using SuperPowerXML.Model;
using UnityEngine;

namespace CalraTo.Utilities
{
    public class Bezier
    {
        private List<Vector3> _points;

        public List<Vector3> Points
        {
            get
            {
                // The list is created on first read, so Points is never null.
                if (_points == null)
                {
                    _points = new List<Vector3>();
                }
                return _points;
            }
        }
    }

    public class VMLToBezier
    {
        private List<Bezier> _beziers;

        public List<Bezier> Beziers
        {
            get
            {
                if (_beziers == null)
                {
                    _beziers = new List<Bezier>();
                }
                return _beziers;
            }
        }

        public List<Bezier> GetBeziersFromVML(PMotionPoints motionPoints)
        {
            Bezier bezier = null;
            Vector3 point = Vector3.zero;
            Vector3 lastPoint = Vector3.zero;

            // Returns null here rather than an empty list, so callers must check for null.
            if (motionPoints.MotionPointsSegments == null)
            {
                return null;
            }

            foreach (PMotionPointsSegment segment in motionPoints.MotionPointsSegments)
            {
                switch (segment.Type)
                {
                    case PMotionPointsSegment.TypeEnum.MoveTo:
                        // Each MoveTo opens a new Bezier and adds it to the shared list at once,
                        // so it is returned even if no segment follows. Its first motion point
                        // must exist.
                        bezier = new Bezier();
                        Beziers.Add(bezier);
                        point = PowerXmlUtilities.PVectorToVector2(segment.MotionPoints[0]);
                        lastPoint = point;
                        bezier.Points.Add(point);
                        break;

                    case PMotionPointsSegment.TypeEnum.LineTo:
                        if (bezier == null)
                        {
                            Debug.LogError("LineTo must be called after MoveTo!");
                            break;
                        }
                        // A Count of 1 means only the MoveTo point is present, and it already
                        // serves as the start. Otherwise the previous end is repeated to open a
                        // new four-point group.
                        if (bezier.Points.Count != 1)
                        {
                            bezier.Points.Add(lastPoint);
                        }
                        // A line is stored as a cubic whose control points sit on its ends. For
                        // example, MoveTo (0,0) then LineTo (1,0) gives (0,0), (0,0), (1,0),
                        // (1,0).
                        bezier.Points.Add(lastPoint);
                        if (segment.MotionPoints.Count > 0)
                        {
                            point = PowerXmlUtilities.PVectorToVector2(segment.MotionPoints[0]);
                            bezier.Points.Add(point);
                            point = PowerXmlUtilities.PVectorToVector2(segment.MotionPoints[0]);
                            bezier.Points.Add(point);
                            lastPoint = point;
                        }
                        break;

                    case PMotionPointsSegment.TypeEnum.CurveTo:
                        if (bezier == null)
                        {
                            Debug.LogError("CurveTo must be called after MoveTo!");
                            break;
                        }
                        if (segment.MotionPoints.Count > 2)
                        {
                            if (bezier.Points.Count != 1)
                            {
                                bezier.Points.Add(lastPoint);
                            }
                            // Points are appended in the order index 0, 2, 1. lastPoint takes
                            // index 2, which the next segment repeats as its start.
                            point = PowerXmlUtilities.PVectorToVector2(segment.MotionPoints[0]);
                            bezier.Points.Add(point);
                            point = PowerXmlUtilities.PVectorToVector2(segment.MotionPoints[2]);
                            bezier.Points.Add(point);
                            lastPoint = point;
                            point = PowerXmlUtilities.PVectorToVector2(segment.MotionPoints[1]);
                            bezier.Points.Add(point);
                        }
                        break;
                }
            }

            // This is the same instance-wide list that earlier calls filled.
            return Beziers;
        }
    }
}
