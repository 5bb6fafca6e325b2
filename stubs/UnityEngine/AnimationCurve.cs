// Stand-in for the Unity engine's AnimationCurve: keys joined by cubic Hermite segments, held flat outside them.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A curve through keys; between two keys it follows the cubic whose slopes are the keys' tangents.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] keyframes;

        /// <summary>Creates a curve through the keys.</summary>
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>A copy of the keys, in time order; setting replaces them all.</summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])this.keyframes.Clone();
            set
            {
                this.keyframes = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(this.keyframes, (a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>The number of keys.</summary>
        public int length => this.keyframes.Length;

        /// <summary>The straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }

            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, slope, slope),
                new Keyframe(timeEnd, valueEnd, slope, slope));
        }

        /// <summary>The value of the curve at time (the end keys' values outside the keys; 0 with no keys).</summary>
        public float Evaluate(float time)
        {
            Keyframe[] k = this.keyframes;
            if (k.Length == 0)
            {
                return 0f;
            }

            if (time <= k[0].time)
            {
                return k[0].value;
            }

            if (time >= k[k.Length - 1].time)
            {
                return k[k.Length - 1].value;
            }

            int i = 1;
            while (k[i].time < time)
            {
                i++;
            }

            Keyframe a = k[i - 1];
            Keyframe b = k[i];
            float dt = b.time - a.time;
            if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return dt <= 0f ? b.value : a.value;
            }

            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value
                + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (-2f * s3 + 3f * s2) * b.value
                + (s3 - s2) * dt * b.inTangent;
        }
    }
}
