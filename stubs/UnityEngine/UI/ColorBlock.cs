// Stand-in for the Unity engine's ColorBlock: the tints of a selectable's states.
namespace UnityEngine.UI
{
    /// <summary>
    /// Tints of a selectable's states.
    /// </summary>
    public struct ColorBlock
    {
        /// <summary>
        /// The engine's default tints.
        /// </summary>
        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
                    pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
                    disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
                };
            }
        }

        /// <summary>
        /// Tint when nothing goes on.
        /// </summary>
        public Color normalColor { get; set; }

        /// <summary>
        /// Tint under the pointer.
        /// </summary>
        public Color highlightedColor { get; set; }

        /// <summary>
        /// Tint while pressed.
        /// </summary>
        public Color pressedColor { get; set; }

        /// <summary>
        /// Tint when not usable.
        /// </summary>
        public Color disabledColor { get; set; }
    }
}
