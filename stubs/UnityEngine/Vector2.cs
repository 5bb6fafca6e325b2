// Stand-in for the Unity engine's Vector2: a 2D float vector with the engine's maths.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 2D vector of floats.
    /// </summary>
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        /// <summary>The x component.</summary>
        public float x;

        /// <summary>The y component.</summary>
        public float y;

        /// <summary>Creates a vector from its components.</summary>
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>(0, 0).</summary>
        public static Vector2 zero => new Vector2(0f, 0f);

        /// <summary>(1, 1).</summary>
        public static Vector2 one => new Vector2(1f, 1f);

        /// <summary>(0, 1).</summary>
        public static Vector2 up => new Vector2(0f, 1f);

        /// <summary>(0, -1).</summary>
        public static Vector2 down => new Vector2(0f, -1f);

        /// <summary>(-1, 0).</summary>
        public static Vector2 left => new Vector2(-1f, 0f);

        /// <summary>(1, 0).</summary>
        public static Vector2 right => new Vector2(1f, 0f);

        /// <summary>The length of the vector.</summary>
        public float magnitude => MathF.Sqrt(this.x * this.x + this.y * this.y);

        /// <summary>The squared length of the vector.</summary>
        public float sqrMagnitude => this.x * this.x + this.y * this.y;

        /// <summary>The vector with length 1 (zero when too short to normalize).</summary>
        public Vector2 normalized
        {
            get
            {
                Vector2 v = this;
                v.Normalize();
                return v;
            }
        }

        /// <summary>Makes this vector length 1, or zero when it is too short.</summary>
        public void Normalize()
        {
            float mag = this.magnitude;
            this = mag > 1e-5f ? this / mag : zero;
        }

        /// <summary>Dot product.</summary>
        public static float Dot(Vector2 lhs, Vector2 rhs) => lhs.x * rhs.x + lhs.y * rhs.y;

        /// <summary>Component-wise product.</summary>
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        /// <summary>Component-wise maximum.</summary>
        public static Vector2 Max(Vector2 lhs, Vector2 rhs) => new Vector2(Math.Max(lhs.x, rhs.x), Math.Max(lhs.y, rhs.y));

        /// <summary>The vector shortened to at most maxLength.</summary>
        public static Vector2 ClampMagnitude(Vector2 vector, float maxLength)
        {
            float sqr = vector.sqrMagnitude;
            return sqr > maxLength * maxLength ? vector / MathF.Sqrt(sqr) * maxLength : vector;
        }

        /// <summary>Unsigned angle in degrees between two vectors.</summary>
        public static float Angle(Vector2 from, Vector2 to)
        {
            float denominator = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (denominator < 1e-15f)
            {
                return 0f;
            }

            return MathF.Acos(Mathf.Clamp(Dot(from, to) / denominator, -1f, 1f)) * Mathf.Rad2Deg;
        }

        /// <summary>Interpolates from a to b by t clamped to [0, 1].</summary>
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        /// <summary>The direction reflected off the surface with the given normal.</summary>
        public static Vector2 Reflect(Vector2 inDirection, Vector2 inNormal) => inDirection - 2f * Dot(inDirection, inNormal) * inNormal;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);

        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);

        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);

        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);

        /// <summary>Approximate equality: the points are less than 1e-5 apart.</summary>
        public static bool operator ==(Vector2 lhs, Vector2 rhs) => (lhs - rhs).sqrMagnitude < 1e-10f;

        public static bool operator !=(Vector2 lhs, Vector2 rhs) => !(lhs == rhs);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

        /// <summary>Exact equality of the components.</summary>
        public bool Equals(Vector2 other) => this.x.Equals(other.x) && this.y.Equals(other.y);

        /// <inheritdoc/>
        public override bool Equals(object other) => other is Vector2 v && this.Equals(v);

        /// <inheritdoc/>
        public override int GetHashCode() => this.x.GetHashCode() ^ (this.y.GetHashCode() << 2);

        /// <summary>"(x, y)" with two decimals.</summary>
        public override string ToString() => FormattableString.Invariant($"({this.x:F2}, {this.y:F2})");
    }
}
