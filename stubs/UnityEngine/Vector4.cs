// Stand-in for the Unity engine's Vector4: four floats, as passed to shaders.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 4D vector of floats.
    /// </summary>
    [Serializable]
    public struct Vector4
    {
        /// <summary>The x component.</summary>
        public float x;

        /// <summary>The y component.</summary>
        public float y;

        /// <summary>The z component.</summary>
        public float z;

        /// <summary>The w component.</summary>
        public float w;

        /// <summary>Creates a vector from its components.</summary>
        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>"(x, y, z, w)" with two decimals.</summary>
        public override string ToString() => FormattableString.Invariant($"({this.x:F2}, {this.y:F2}, {this.z:F2}, {this.w:F2})");
    }
}
