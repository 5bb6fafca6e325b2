// Stand-in for the Unity engine's Bounds: an axis-aligned 3D box of floats.
using System;

namespace UnityEngine
{
    /// <summary>
    /// An axis-aligned box given by its centre and size.
    /// </summary>
    [Serializable]
    public struct Bounds
    {
        /// <summary>Creates a box from its centre and size.</summary>
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.extents = size * 0.5f;
        }

        /// <summary>The centre.</summary>
        public Vector3 center { get; set; }

        /// <summary>Half the size.</summary>
        public Vector3 extents { get; set; }

        /// <summary>The full size.</summary>
        public Vector3 size
        {
            get => this.extents * 2f;
            set => this.extents = value * 0.5f;
        }

        /// <summary>The minimum corner.</summary>
        public Vector3 min => this.center - this.extents;

        /// <summary>The maximum corner.</summary>
        public Vector3 max => this.center + this.extents;

        /// <summary>Whether the point lies inside or on the box.</summary>
        public bool Contains(Vector3 point)
        {
            Vector3 min = this.min;
            Vector3 max = this.max;
            return point.x >= min.x && point.x <= max.x
                && point.y >= min.y && point.y <= max.y
                && point.z >= min.z && point.z <= max.z;
        }
    }
}
