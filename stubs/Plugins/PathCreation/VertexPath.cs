// Replaces PathCreation's VertexPath: positions, directions and distances along a polyline.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    /// <summary>
    /// A path through points in world space, straight between them, optionally closed (the last point joins the
    /// first). Distances are measured along the path; a time is a distance as a fraction of the length.
    /// </summary>
    public class VertexPath
    {
        private readonly Vector3[] points;
        private readonly float[] distances;

        /// <summary>
        /// Creates the path through <paramref name="points"/>.
        /// </summary>
        public VertexPath(IEnumerable<Vector3> points, bool isClosedLoop)
        {
            var list = new List<Vector3>(points);
            if (isClosedLoop && list.Count > 1)
            {
                list.Add(list[0]);
            }

            this.points = list.ToArray();
            this.isClosedLoop = isClosedLoop;
            this.distances = new float[this.points.Length];
            Vector3 min = this.points.Length > 0 ? this.points[0] : Vector3.zero;
            Vector3 max = min;
            for (int i = 0; i < this.points.Length; i++)
            {
                Vector3 p = this.points[i];
                if (i > 0)
                {
                    this.distances[i] = this.distances[i - 1] + (p - this.points[i - 1]).magnitude;
                }

                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }

            this.length = this.points.Length > 0 ? this.distances[this.points.Length - 1] : 0f;
            this.bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Whether the path joins its last point back to the first.</summary>
        public bool isClosedLoop { get; }

        /// <summary>Length of the path.</summary>
        public float length { get; }

        /// <summary>Box around all the points.</summary>
        public Bounds bounds { get; }

        /// <summary>
        /// The point at time <paramref name="t"/> (0 start, 1 end).
        /// </summary>
        public Vector3 GetPoint(float t, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            return this.GetPointAtDistance(t * this.length, endOfPathInstruction);
        }

        /// <summary>
        /// The point <paramref name="dst"/> along the path.
        /// </summary>
        public Vector3 GetPointAtDistance(float dst, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            if (this.points.Length == 0)
            {
                return Vector3.zero;
            }

            int i = this.FindSegment(this.MapDistance(dst, endOfPathInstruction), out float along);
            if (i < 0)
            {
                return this.points[0];
            }

            Vector3 a = this.points[i];
            Vector3 b = this.points[i + 1];
            float segmentLength = this.distances[i + 1] - this.distances[i];
            return segmentLength > 0f ? a + (b - a) * (along / segmentLength) : a;
        }

        /// <summary>
        /// The unit direction of the path <paramref name="dst"/> along it.
        /// </summary>
        public Vector3 GetDirectionAtDistance(float dst, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            int i = this.FindSegment(this.MapDistance(dst, endOfPathInstruction), out _);
            return i < 0 ? Vector3.zero : (this.points[i + 1] - this.points[i]).normalized;
        }

        /// <summary>
        /// The point of the path closest to <paramref name="p"/>.
        /// </summary>
        public Vector3 GetClosestPointOnPath(Vector3 p)
        {
            return this.GetPointAtDistance(this.GetClosestDistanceAlongPath(p), EndOfPathInstruction.Stop);
        }

        /// <summary>
        /// The distance along the path of its point closest to <paramref name="p"/>.
        /// </summary>
        public float GetClosestDistanceAlongPath(Vector3 p)
        {
            float best = float.MaxValue;
            float bestDistance = 0f;
            for (int i = 0; i + 1 < this.points.Length; i++)
            {
                Vector3 a = this.points[i];
                Vector3 ab = this.points[i + 1] - a;
                float sqrLength = ab.sqrMagnitude;
                float f = sqrLength > 0f ? Math.Clamp(Vector3.Dot(p - a, ab) / sqrLength, 0f, 1f) : 0f;
                float sqrDistance = (a + ab * f - p).sqrMagnitude;
                if (sqrDistance < best)
                {
                    best = sqrDistance;
                    bestDistance = this.distances[i] + (this.distances[i + 1] - this.distances[i]) * f;
                }
            }

            return bestDistance;
        }

        /// <summary>
        /// The time (0 start, 1 end) of the path's point closest to <paramref name="p"/>.
        /// </summary>
        public float GetClosestTimeOnPath(Vector3 p)
        {
            return this.length > 0f ? this.GetClosestDistanceAlongPath(p) / this.length : 0f;
        }

        private float MapDistance(float dst, EndOfPathInstruction endOfPathInstruction)
        {
            if (this.length <= 0f)
            {
                return 0f;
            }

            switch (endOfPathInstruction)
            {
                case EndOfPathInstruction.Loop:
                    dst %= this.length;
                    return dst < 0f ? dst + this.length : dst;
                case EndOfPathInstruction.Reverse:
                    dst %= 2f * this.length;
                    dst = dst < 0f ? dst + 2f * this.length : dst;
                    return dst > this.length ? 2f * this.length - dst : dst;
                default:
                    return Math.Clamp(dst, 0f, this.length);
            }
        }

        /// <summary>
        /// Index of the segment holding distance <paramref name="dst"/> (-1 if the path has no segment), with the
        /// distance into that segment.
        /// </summary>
        private int FindSegment(float dst, out float along)
        {
            along = 0f;
            if (this.points.Length < 2)
            {
                return -1;
            }

            int i = 0;
            while (i < this.points.Length - 2 && dst > this.distances[i + 1])
            {
                i++;
            }

            along = dst - this.distances[i];
            return i;
        }
    }
}
