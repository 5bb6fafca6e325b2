// Replaces Rewired's AxisRange (Rewired): which part of an axis an element covers.
namespace Rewired
{
    /// <summary>
    /// The part of an axis: all of it, or one direction.
    /// </summary>
    public enum AxisRange
    {
        /// <summary>The whole axis.</summary>
        Full,
        /// <summary>The positive half.</summary>
        Positive,
        /// <summary>The negative half.</summary>
        Negative,
    }
}
