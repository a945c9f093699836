// Stand-in for PathCreation (Bezier Path Creator): BezierPath, a smooth chain of cubic Bezier segments through given points,
// and VertexPath, evenly spaced points along it with their tangents, the length and the fraction of it at each point.
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    // The plane the path lies in: xz keeps the points on the horizontal plane (y = 0).
    public enum PathSpace
    {
        xz
    }

    public class BezierPath
    {
        private readonly List<Vector3> _anchors = new List<Vector3>();
        private readonly bool _isClosed;
        private readonly PathSpace _space;

        public BezierPath(IEnumerable<Vector3> points, bool isClosed, PathSpace space)
        {
            _isClosed = isClosed;
            _space = space;
            foreach (Vector3 p in points) {
                _anchors.Add(_space == PathSpace.xz ? new Vector3(p.x, 0f, p.z) : p);
            }
        }

        internal bool IsClosed { get { return _isClosed; } }

        internal int NumSegments {
            get {
                if (_anchors.Count < 2) {
                    return 0;
                }
                return _isClosed ? _anchors.Count : _anchors.Count - 1;
            }
        }

        Vector3 Anchor(int i)
        {
            int n = _anchors.Count;
            if (_isClosed) {
                return _anchors[((i % n) + n) % n];
            }
            return _anchors[Mathf.Clamp(i, 0, n - 1)];
        }

        // The four points of segment s: its two anchors, with control points set so that the curve passes smoothly
        // through each anchor, heading from the anchor before it towards the anchor after it.
        void Segment(int s, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            p0 = Anchor(s);
            p3 = Anchor(s + 1);
            p1 = p0 + (p3 - Anchor(s - 1)) / 6f;
            p2 = p3 - (Anchor(s + 2) - p0) / 6f;
        }

        internal Vector3 Evaluate(int s, float t)
        {
            Vector3 p0, p1, p2, p3;
            Segment(s, out p0, out p1, out p2, out p3);
            float u = 1f - t;
            return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
        }

        internal Vector3 Derivative(int s, float t)
        {
            Vector3 p0, p1, p2, p3;
            Segment(s, out p0, out p1, out p2, out p3);
            float u = 1f - t;
            return (p1 - p0) * (3f * u * u) + (p2 - p1) * (6f * u * t) + (p3 - p2) * (3f * t * t);
        }

        internal float ControlLength(int s)
        {
            Vector3 p0, p1, p2, p3;
            Segment(s, out p0, out p1, out p2, out p3);
            return Vector3.Distance(p0, p1) + Vector3.Distance(p1, p2) + Vector3.Distance(p2, p3);
        }
    }

    public class VertexPath
    {
        private readonly Vector3[] _points;
        private readonly Vector3[] _tangents;

        public readonly bool isClosedLoop;
        public readonly float length;
        // Fraction of the length from the start to each point.
        public readonly float[] times;
        public readonly Vector3 up;

        // Points evenly spaced along the path: as many as needed for the direction to turn by no more than maxAngleError
        // (degrees) from one point to the next, but no closer together than minVertexDst. Points and tangents are in world
        // space (the path's points are local to transform).
        public VertexPath(BezierPath bezierPath, Transform transform, float maxAngleError, float minVertexDst)
        {
            isClosedLoop = bezierPath.IsClosed;
            up = transform is null ? Vector3.up : transform.TransformDirection(Vector3.up);

            // Fine samples of the curve in world space, with the length run up to each.
            List<int> sampleSegment = new List<int>();
            List<float> sampleT = new List<float>();
            List<Vector3> samplePoint = new List<Vector3>();
            List<float> sampleDist = new List<float>();
            float turned = 0f;
            int segments = bezierPath.NumSegments;
            for (int s = 0; s < segments; s++) {
                int steps = Mathf.Clamp(Mathf.CeilToInt(bezierPath.ControlLength(s) * 100f), 10, 1000);
                for (int k = (s == 0 ? 0 : 1); k <= steps; k++) {
                    float t = k / (float)steps;
                    Vector3 p = ToWorld(transform, bezierPath.Evaluate(s, t));
                    float dist = 0f;
                    if (samplePoint.Count > 0) {
                        Vector3 step = p - samplePoint[samplePoint.Count - 1];
                        dist = sampleDist[sampleDist.Count - 1] + step.magnitude;
                        if (samplePoint.Count > 1) {
                            Vector3 before = samplePoint[samplePoint.Count - 1] - samplePoint[samplePoint.Count - 2];
                            if (before.sqrMagnitude > 0f && step.sqrMagnitude > 0f) {
                                turned += Vector3.Angle(before, step);
                            }
                        }
                    }
                    sampleSegment.Add(s);
                    sampleT.Add(t);
                    samplePoint.Add(p);
                    sampleDist.Add(dist);
                }
            }
            length = sampleDist.Count > 0 ? sampleDist[sampleDist.Count - 1] : 0f;

            int spans = maxAngleError > 0f ? Mathf.CeilToInt(turned / maxAngleError) : 1;
            if (minVertexDst > 0f) {
                spans = Mathf.Min(spans, Mathf.FloorToInt(length / minVertexDst));
            }
            spans = Mathf.Max(1, spans);

            int count = segments == 0 ? 0 : (isClosedLoop ? spans : spans + 1);
            _points = new Vector3[count];
            _tangents = new Vector3[count];
            times = new float[count];
            int at = 0;
            for (int v = 0; v < count; v++) {
                float wanted = length * v / spans;
                while (at + 1 < sampleDist.Count - 1 && sampleDist[at + 1] < wanted) {
                    at++;
                }
                // Between samples at and at + 1 on the same segment: find the curve parameter there.
                int next = Mathf.Min(at + 1, sampleDist.Count - 1);
                float span = sampleDist[next] - sampleDist[at];
                float f = span > 0f ? Mathf.Clamp01((wanted - sampleDist[at]) / span) : 0f;
                int segment = sampleSegment[next];
                float tAt = sampleSegment[at] == segment ? sampleT[at] : 0f;
                float tCurve = Mathf.Lerp(tAt, sampleT[next], f);
                _points[v] = ToWorld(transform, bezierPath.Evaluate(segment, tCurve));
                Vector3 tangent = bezierPath.Derivative(segment, tCurve);
                _tangents[v] = (transform is null ? tangent : transform.TransformDirection(tangent)).normalized;
                times[v] = length > 0f ? wanted / length : 0f;
            }
        }

        static Vector3 ToWorld(Transform transform, Vector3 local)
        {
            return transform is null ? local : transform.TransformPoint(local);
        }

        public int NumPoints {
            get { return _points.Length; }
        }

        public Vector3 GetPoint(int index)
        {
            return _points[index];
        }

        // Unit direction of the path at point index.
        public Vector3 GetTangent(int index)
        {
            return _tangents[index];
        }
    }
}
