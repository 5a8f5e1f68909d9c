// Stand-in for the Vectrosity plug-in (Vectrosity.VectorLine): a line of points on its own object, Bezier curves made
// into its points and points read along its length. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }

    public class VectorLine
    {
        public List<Vector3> points3 { get; }
        public RectTransform rectTransform { get; }

        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType)
        {
            points3 = points;
            rectTransform = (RectTransform)new GameObject(name).transform;
        }

        public void Resize(int newCount)
        {
            while (points3.Count > newCount) points3.RemoveAt(points3.Count - 1);
            while (points3.Count < newCount) points3.Add(Vector3.zero);
        }

        // The whole line as one curve from anchor1 to anchor2.
        public void MakeCurve(Vector3 anchor1, Vector3 control1, Vector3 anchor2, Vector3 control2) =>
            MakeCurve(anchor1, control1, anchor2, control2, points3.Count - 1, 0);

        // segments + 1 points of the cubic Bezier curve, written from index on.
        public void MakeCurve(Vector3 anchor1, Vector3 control1, Vector3 anchor2, Vector3 control2, int segments, int index)
        {
            for (int i = 0; i <= segments && index + i < points3.Count; i++)
            {
                float t = segments == 0 ? 0f : (float)i / segments, u = 1f - t;
                points3[index + i] = u * u * u * anchor1 + 3f * u * u * t * control1 + 3f * u * t * t * control2 + t * t * t * anchor2;
            }
        }

        public void Draw3D() { }

        // The point at the fraction of the line's length.
        public Vector3 GetPoint3D01(float distance)
        {
            if (points3.Count == 0) return Vector3.zero;
            float total = 0f;
            for (int i = 1; i < points3.Count; i++) total += (points3[i] - points3[i - 1]).magnitude;
            float target = Mathf.Clamp01(distance) * total;
            for (int i = 1; i < points3.Count; i++)
            {
                float step = (points3[i] - points3[i - 1]).magnitude;
                if (step > 0f && target <= step) return points3[i - 1] + (points3[i] - points3[i - 1]) * (target / step);
                target -= step;
            }
            return points3[points3.Count - 1];
        }
    }
}
