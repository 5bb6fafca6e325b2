// Replaces TextMesh Pro's TextAlignmentOptions (TMPro): where text sits in its box.
namespace TMPro
{
    /// <summary>
    /// Horizontal and vertical alignment of text.
    /// </summary>
    public enum TextAlignmentOptions
    {
        /// <summary>Top left.</summary>
        TopLeft,
        /// <summary>Top centre.</summary>
        Top,
        /// <summary>Top right.</summary>
        TopRight,
        /// <summary>Middle left.</summary>
        Left,
        /// <summary>Middle centre.</summary>
        Center,
        /// <summary>Middle right.</summary>
        Right,
        /// <summary>Bottom left.</summary>
        BottomLeft,
        /// <summary>Bottom centre.</summary>
        Bottom,
        /// <summary>Bottom right.</summary>
        BottomRight,
    }
}
