// Stand-in for the Unity engine's SpriteRenderer: holds the sprite, colour and flips; draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// Renderer of a sprite.
    /// </summary>
    public sealed class SpriteRenderer : Renderer
    {
        /// <summary>
        /// Sprite drawn.
        /// </summary>
        public Sprite sprite { get; set; }

        /// <summary>
        /// Tint of the sprite.
        /// </summary>
        public Color color { get; set; } = Color.white;

        /// <summary>
        /// Whether the sprite is mirrored horizontally.
        /// </summary>
        public bool flipX { get; set; }

        /// <summary>
        /// Whether the sprite is mirrored vertically.
        /// </summary>
        public bool flipY { get; set; }
    }
}
