// Stand-in for the Unity engine's RectOffset: padding around a rectangle.
namespace UnityEngine
{
    /// <summary>
    /// Offsets of the four edges of a rectangle.
    /// </summary>
    public class RectOffset
    {
        /// <summary>Creates an offset of zero on every edge.</summary>
        public RectOffset()
        {
        }

        /// <summary>Creates an offset from its four edges.</summary>
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        /// <summary>The left edge.</summary>
        public int left { get; set; }

        /// <summary>The right edge.</summary>
        public int right { get; set; }

        /// <summary>The top edge.</summary>
        public int top { get; set; }

        /// <summary>The bottom edge.</summary>
        public int bottom { get; set; }

        /// <summary>left + right.</summary>
        public int horizontal => this.left + this.right;

        /// <summary>top + bottom.</summary>
        public int vertical => this.top + this.bottom;
    }
}
