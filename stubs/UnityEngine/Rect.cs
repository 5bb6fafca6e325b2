// Stand-in for the Unity engine's Rect: an axis-aligned 2D rectangle of floats.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A rectangle given by its minimum corner (x, y) and its width and height.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        private float xPos;
        private float yPos;
        private float w;
        private float h;

        /// <summary>Creates a rectangle from its minimum corner and size.</summary>
        public Rect(float x, float y, float width, float height)
        {
            this.xPos = x;
            this.yPos = y;
            this.w = width;
            this.h = height;
        }

        /// <summary>Creates a rectangle from its minimum corner and size.</summary>
        public Rect(Vector2 position, Vector2 size)
            : this(position.x, position.y, size.x, size.y)
        {
        }

        /// <summary>The rectangle at the origin with no size.</summary>
        public static Rect zero => new Rect(0f, 0f, 0f, 0f);

        /// <summary>The minimum x.</summary>
        public float x
        {
            get => this.xPos;
            set => this.xPos = value;
        }

        /// <summary>The minimum y.</summary>
        public float y
        {
            get => this.yPos;
            set => this.yPos = value;
        }

        /// <summary>The width.</summary>
        public float width
        {
            get => this.w;
            set => this.w = value;
        }

        /// <summary>The height.</summary>
        public float height
        {
            get => this.h;
            set => this.h = value;
        }

        /// <summary>The minimum corner; setting it moves the rectangle.</summary>
        public Vector2 position
        {
            get => new Vector2(this.xPos, this.yPos);
            set
            {
                this.xPos = value.x;
                this.yPos = value.y;
            }
        }

        /// <summary>The width and height.</summary>
        public Vector2 size
        {
            get => new Vector2(this.w, this.h);
            set
            {
                this.w = value.x;
                this.h = value.y;
            }
        }

        /// <summary>The centre; setting it moves the rectangle.</summary>
        public Vector2 center
        {
            get => new Vector2(this.xPos + this.w / 2f, this.yPos + this.h / 2f);
            set
            {
                this.xPos = value.x - this.w / 2f;
                this.yPos = value.y - this.h / 2f;
            }
        }

        /// <summary>The minimum corner; setting it keeps the maximum corner.</summary>
        public Vector2 min
        {
            get => new Vector2(this.xMin, this.yMin);
            set
            {
                this.xMin = value.x;
                this.yMin = value.y;
            }
        }

        /// <summary>The maximum corner; setting it keeps the minimum corner.</summary>
        public Vector2 max
        {
            get => new Vector2(this.xMax, this.yMax);
            set
            {
                this.xMax = value.x;
                this.yMax = value.y;
            }
        }

        /// <summary>The left edge; setting it keeps the right edge.</summary>
        public float xMin
        {
            get => this.xPos;
            set
            {
                float oldMax = this.xMax;
                this.xPos = value;
                this.w = oldMax - value;
            }
        }

        /// <summary>The bottom edge; setting it keeps the top edge.</summary>
        public float yMin
        {
            get => this.yPos;
            set
            {
                float oldMax = this.yMax;
                this.yPos = value;
                this.h = oldMax - value;
            }
        }

        /// <summary>The right edge; setting it keeps the left edge.</summary>
        public float xMax
        {
            get => this.xPos + this.w;
            set => this.w = value - this.xPos;
        }

        /// <summary>The top edge; setting it keeps the bottom edge.</summary>
        public float yMax
        {
            get => this.yPos + this.h;
            set => this.h = value - this.yPos;
        }

        /// <summary>Whether the point lies inside (minimum edges included, maximum edges excluded).</summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= this.xMin && point.x < this.xMax && point.y >= this.yMin && point.y < this.yMax;
        }

        /// <summary>Whether the point's x and y lie inside.</summary>
        public bool Contains(Vector3 point) => this.Contains((Vector2)point);

        public static bool operator ==(Rect lhs, Rect rhs) => lhs.Equals(rhs);

        public static bool operator !=(Rect lhs, Rect rhs) => !lhs.Equals(rhs);

        /// <summary>Exact equality.</summary>
        public bool Equals(Rect other) => this.xPos.Equals(other.xPos) && this.yPos.Equals(other.yPos) && this.w.Equals(other.w) && this.h.Equals(other.h);

        /// <inheritdoc/>
        public override bool Equals(object other) => other is Rect r && this.Equals(r);

        /// <inheritdoc/>
        public override int GetHashCode() => this.xPos.GetHashCode() ^ (this.w.GetHashCode() << 2) ^ (this.yPos.GetHashCode() >> 2) ^ (this.h.GetHashCode() >> 1);

        /// <summary>"(x:.., y:.., width:.., height:..)" with two decimals.</summary>
        public override string ToString() => FormattableString.Invariant($"(x:{this.xPos:F2}, y:{this.yPos:F2}, width:{this.w:F2}, height:{this.h:F2})");
    }
}
