// Stand-in for the Unity engine's Keyframe: one key of an AnimationCurve.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A key of an animation curve: a value at a time, with the slopes entering and leaving it.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        /// <summary>Creates a key with flat tangents.</summary>
        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        /// <summary>Creates a key with the given tangents.</summary>
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        /// <summary>The time of the key.</summary>
        public float time { get; set; }

        /// <summary>The value at the key.</summary>
        public float value { get; set; }

        /// <summary>The slope arriving at the key.</summary>
        public float inTangent { get; set; }

        /// <summary>The slope leaving the key.</summary>
        public float outTangent { get; set; }
    }
}
