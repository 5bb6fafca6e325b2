// Stand-in for the Unity engine's Vector3Int: a 3D integer vector (tilemap cells, sizes).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 3D vector of integers.
    /// </summary>
    [Serializable]
    public struct Vector3Int : IEquatable<Vector3Int>
    {
        /// <summary>The x component.</summary>
        public int x;

        /// <summary>The y component.</summary>
        public int y;

        /// <summary>The z component.</summary>
        public int z;

        /// <summary>Creates a vector from its components.</summary>
        public Vector3Int(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>(0, 0, 0).</summary>
        public static Vector3Int zero => new Vector3Int(0, 0, 0);

        /// <summary>(1, 1, 1).</summary>
        public static Vector3Int one => new Vector3Int(1, 1, 1);

        /// <summary>(0, 1, 0).</summary>
        public static Vector3Int up => new Vector3Int(0, 1, 0);

        /// <summary>(0, -1, 0).</summary>
        public static Vector3Int down => new Vector3Int(0, -1, 0);

        /// <summary>(-1, 0, 0).</summary>
        public static Vector3Int left => new Vector3Int(-1, 0, 0);

        /// <summary>(1, 0, 0).</summary>
        public static Vector3Int right => new Vector3Int(1, 0, 0);

        /// <summary>(0, 0, 1).</summary>
        public static Vector3Int forward => new Vector3Int(0, 0, 1);

        /// <summary>Component-wise product.</summary>
        public static Vector3Int Scale(Vector3Int a, Vector3Int b) => new Vector3Int(a.x * b.x, a.y * b.y, a.z * b.z);

        /// <summary>Each component rounded down.</summary>
        public static Vector3Int FloorToInt(Vector3 v) => new Vector3Int(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Mathf.FloorToInt(v.z));

        /// <summary>Each component rounded to the nearest integer.</summary>
        public static Vector3Int RoundToInt(Vector3 v) => new Vector3Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));

        public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3Int operator -(Vector3Int a, Vector3Int b) => new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3Int operator -(Vector3Int v) => new Vector3Int(-v.x, -v.y, -v.z);

        public static Vector3Int operator *(Vector3Int a, Vector3Int b) => new Vector3Int(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3Int operator *(Vector3Int a, int b) => new Vector3Int(a.x * b, a.y * b, a.z * b);

        public static Vector3Int operator *(int a, Vector3Int b) => new Vector3Int(a * b.x, a * b.y, a * b.z);

        public static Vector3Int operator /(Vector3Int a, int b) => new Vector3Int(a.x / b, a.y / b, a.z / b);

        public static bool operator ==(Vector3Int lhs, Vector3Int rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;

        public static bool operator !=(Vector3Int lhs, Vector3Int rhs) => !(lhs == rhs);

        public static implicit operator Vector3(Vector3Int v) => new Vector3(v.x, v.y, v.z);

        public static explicit operator Vector2Int(Vector3Int v) => new Vector2Int(v.x, v.y);

        /// <inheritdoc/>
        public bool Equals(Vector3Int other) => this == other;

        /// <inheritdoc/>
        public override bool Equals(object other) => other is Vector3Int v && this == v;

        /// <inheritdoc/>
        public override int GetHashCode() => unchecked(this.x * 73856093 ^ this.y * 19349663 ^ this.z * 83492791);

        /// <summary>"(x, y, z)".</summary>
        public override string ToString() => FormattableString.Invariant($"({this.x}, {this.y}, {this.z})");
    }
}
