// Stand-in for the Unity engine's Vector2Int: a 2D integer vector (grid cells, sizes).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 2D vector of integers.
    /// </summary>
    [Serializable]
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        /// <summary>The x component.</summary>
        public int x;

        /// <summary>The y component.</summary>
        public int y;

        /// <summary>Creates a vector from its components.</summary>
        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>(0, 0).</summary>
        public static Vector2Int zero => new Vector2Int(0, 0);

        /// <summary>(1, 1).</summary>
        public static Vector2Int one => new Vector2Int(1, 1);

        /// <summary>(0, 1).</summary>
        public static Vector2Int up => new Vector2Int(0, 1);

        /// <summary>(0, -1).</summary>
        public static Vector2Int down => new Vector2Int(0, -1);

        /// <summary>(-1, 0).</summary>
        public static Vector2Int left => new Vector2Int(-1, 0);

        /// <summary>(1, 0).</summary>
        public static Vector2Int right => new Vector2Int(1, 0);

        /// <summary>Multiplies this vector by another component-wise.</summary>
        public void Scale(Vector2Int scale)
        {
            this.x *= scale.x;
            this.y *= scale.y;
        }

        /// <summary>Component-wise product.</summary>
        public static Vector2Int Scale(Vector2Int a, Vector2Int b) => new Vector2Int(a.x * b.x, a.y * b.y);

        /// <summary>Each component rounded down.</summary>
        public static Vector2Int FloorToInt(Vector2 v) => new Vector2Int(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));

        /// <summary>Each component rounded to the nearest integer.</summary>
        public static Vector2Int RoundToInt(Vector2 v) => new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));

        public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);

        public static Vector2Int operator -(Vector2Int a, Vector2Int b) => new Vector2Int(a.x - b.x, a.y - b.y);

        public static Vector2Int operator -(Vector2Int v) => new Vector2Int(-v.x, -v.y);

        public static Vector2Int operator *(Vector2Int a, Vector2Int b) => new Vector2Int(a.x * b.x, a.y * b.y);

        public static Vector2Int operator *(Vector2Int a, int b) => new Vector2Int(a.x * b, a.y * b);

        public static Vector2Int operator *(int a, Vector2Int b) => new Vector2Int(a * b.x, a * b.y);

        public static Vector2Int operator /(Vector2Int a, int b) => new Vector2Int(a.x / b, a.y / b);

        public static bool operator ==(Vector2Int lhs, Vector2Int rhs) => lhs.x == rhs.x && lhs.y == rhs.y;

        public static bool operator !=(Vector2Int lhs, Vector2Int rhs) => !(lhs == rhs);

        public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);

        public static explicit operator Vector3Int(Vector2Int v) => new Vector3Int(v.x, v.y, 0);

        /// <inheritdoc/>
        public bool Equals(Vector2Int other) => this == other;

        /// <inheritdoc/>
        public override bool Equals(object other) => other is Vector2Int v && this == v;

        /// <inheritdoc/>
        public override int GetHashCode() => unchecked(this.x * 73856093 ^ this.y * 19349663);

        /// <summary>"(x, y)".</summary>
        public override string ToString() => FormattableString.Invariant($"({this.x}, {this.y})");
    }
}
