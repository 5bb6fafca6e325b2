// Stand-in for the Unity engine's TilemapRenderer: holds its settings and draws nothing.
namespace UnityEngine.Tilemaps
{
    /// <summary>
    /// Renderer of a <see cref="Tilemap"/>.
    /// </summary>
    public sealed class TilemapRenderer : Renderer
    {
        /// <summary>
        /// Corner from which the tiles are drawn.
        /// </summary>
        public enum SortOrder
        {
            /// <summary>From the bottom left corner.</summary>
            BottomLeft = 0,

            /// <summary>From the bottom right corner.</summary>
            BottomRight = 1,

            /// <summary>From the top left corner.</summary>
            TopLeft = 2,

            /// <summary>From the top right corner.</summary>
            TopRight = 3,
        }

        /// <summary>
        /// Corner from which the tiles are drawn.
        /// </summary>
        public SortOrder sortOrder { get; set; }
    }
}
