/*
 * Builds one continuous Vectrosity line out of cubic Bezier curves of 50 segments each.
 * CreateCurve checks that the points come in groups of four and passes each group to AddPoints.
 * AddPoints stores the points, grows the point array and draws the new curve into its own slice of
 * the line. The first curve creates the VectorLine and later ones resize it. Draw renders in 3D
 * and needs at least one curve added first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

public class GenerateBeziers
{
    private VectorLine _line;
    public VectorLine Curve
    {
        get { return _line; }
        set { _line = value; }
    }
    private int _segments = 50;
    private int _curvesCount = 0;
    private List<Vector3> _bezierPoints;
    public List<Vector3> BezierPoints
    {
        get {
            if (_bezierPoints == null) { _bezierPoints = new List<Vector3>(); }
            return _bezierPoints; }
        set { _bezierPoints = value; }
    }

    private Vector3[] _linePoints;
    
    public bool CreateCurve(List<Vector3> points)
    {
        // An empty list passes this check and returns true without adding a curve.
        if (points.Count % 4 != 0)
        {
            Debug.LogError("Could not create curve. Bezier points are not in correct format.");
            return false;
        }
        for (int i = 0; i < points.Count; i += 4)
        {
            AddPoints(points[i], points[i + 1], points[i + 2], points[i + 3]);
        }

        return true;
    }

    /// <summary>
    /// Adds new bezier curve to existing VectorLine.
    /// </summary>
    public void AddPoints(Vector3 anchor1, Vector3 control1, Vector3 anchor2, Vector3 control2) {
        BezierPoints.Add(anchor1);
        BezierPoints.Add(control1);
        BezierPoints.Add(anchor2);
        BezierPoints.Add(control2);

        _curvesCount++;

        // Leaves room for every curve plus one end point: two curves give 50 * 2 + 1 = 101 points.
        Array.Resize(ref _linePoints, _segments * _curvesCount + 1);
        
        if (_line == null)
        {
            InitLine();
        }
        else
        {
            _line.Resize(_linePoints.Length);

            int targetIndex = BezierPoints.Count - 4;

            _line.MakeCurve(
                BezierPoints[targetIndex],
                BezierPoints[targetIndex + 1],
                BezierPoints[targetIndex + 2],
                BezierPoints[targetIndex + 3],
                _segments,
                _segments * (_curvesCount - 1)
            );
        }
    }

    private void InitLine()
    {
        _line = new VectorLine("Curve", _linePoints.ToList<Vector3>(), null, 2f, LineType.Continuous);

        _line.MakeCurve(
            BezierPoints[0],
            BezierPoints[1],
            BezierPoints[2],
            BezierPoints[3]      
        );
    }

    public void Draw() {
        _line.Draw3D();
    }
}
