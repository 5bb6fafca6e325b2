// Stand-in for the Unity engine's BoundsInt: an axis-aligned 3D box of integer cells.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A box of cells given by its minimum corner (position) and size; the maximum is exclusive.
    /// </summary>
    [Serializable]
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        /// <summary>Creates a box from its minimum corner and size.</summary>
        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
            : this(new Vector3Int(xMin, yMin, zMin), new Vector3Int(sizeX, sizeY, sizeZ))
        {
        }

        /// <summary>Creates a box from its minimum corner and size.</summary>
        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            this.position = position;
            this.size = size;
        }

        /// <summary>The origin corner.</summary>
        public Vector3Int position { get; set; }

        /// <summary>The size along each axis.</summary>
        public Vector3Int size { get; set; }

        /// <summary>The smallest x.</summary>
        public int xMin => Math.Min(this.position.x, this.position.x + this.size.x);

        /// <summary>The smallest y.</summary>
        public int yMin => Math.Min(this.position.y, this.position.y + this.size.y);

        /// <summary>The smallest z.</summary>
        public int zMin => Math.Min(this.position.z, this.position.z + this.size.z);

        /// <summary>The largest x (exclusive).</summary>
        public int xMax => Math.Max(this.position.x, this.position.x + this.size.x);

        /// <summary>The largest y (exclusive).</summary>
        public int yMax => Math.Max(this.position.y, this.position.y + this.size.y);

        /// <summary>The largest z (exclusive).</summary>
        public int zMax => Math.Max(this.position.z, this.position.z + this.size.z);

        /// <summary>The minimum corner.</summary>
        public Vector3Int min => new Vector3Int(this.xMin, this.yMin, this.zMin);

        /// <summary>The maximum corner (exclusive).</summary>
        public Vector3Int max => new Vector3Int(this.xMax, this.yMax, this.zMax);

        /// <summary>Every cell inside, x fastest, then y, then z.</summary>
        public IEnumerable<Vector3Int> allPositionsWithin
        {
            get
            {
                Vector3Int min = this.min;
                Vector3Int max = this.max;
                for (int z = min.z; z < max.z; z++)
                {
                    for (int y = min.y; y < max.y; y++)
                    {
                        for (int x = min.x; x < max.x; x++)
                        {
                            yield return new Vector3Int(x, y, z);
                        }
                    }
                }
            }
        }

        /// <summary>Whether the cell lies inside (maximum excluded).</summary>
        public bool Contains(Vector3Int position)
        {
            return position.x >= this.xMin && position.y >= this.yMin && position.z >= this.zMin
                && position.x < this.xMax && position.y < this.yMax && position.z < this.zMax;
        }

        /// <summary>Shrinks this box to its overlap with bounds (empty when they do not overlap).</summary>
        public void ClampToBounds(BoundsInt bounds)
        {
            Vector3Int lo = Clamp(this.min, bounds);
            Vector3Int hi = Clamp(this.max, bounds);
            this.position = lo;
            this.size = hi - lo;
        }

        private static Vector3Int Clamp(Vector3Int v, BoundsInt bounds)
        {
            return new Vector3Int(
                Mathf.Clamp(v.x, bounds.xMin, bounds.xMax),
                Mathf.Clamp(v.y, bounds.yMin, bounds.yMax),
                Mathf.Clamp(v.z, bounds.zMin, bounds.zMax));
        }

        public static bool operator ==(BoundsInt lhs, BoundsInt rhs) => lhs.position == rhs.position && lhs.size == rhs.size;

        public static bool operator !=(BoundsInt lhs, BoundsInt rhs) => !(lhs == rhs);

        /// <inheritdoc/>
        public bool Equals(BoundsInt other) => this == other;

        /// <inheritdoc/>
        public override bool Equals(object other) => other is BoundsInt b && this == b;

        /// <inheritdoc/>
        public override int GetHashCode() => this.position.GetHashCode() ^ (this.size.GetHashCode() << 2);

        /// <summary>"Position: (x, y, z), Size: (x, y, z)".</summary>
        public override string ToString() => $"Position: {this.position}, Size: {this.size}";
    }
}
