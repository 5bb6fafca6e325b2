// Stand-in for the Unity engine's Sprite: a rectangle of a texture.
namespace UnityEngine
{
    /// <summary>
    /// A rectangle of a texture drawn as a 2D image.
    /// </summary>
    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        /// <summary>
        /// Texture the sprite is cut from.
        /// </summary>
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rectangle of the texture, in pixels.
        /// </summary>
        public Rect rect { get; private set; }

        /// <summary>
        /// Pivot, in pixels from the rectangle's corner.
        /// </summary>
        public Vector2 pivot { get; private set; }

        /// <summary>
        /// Pixels of the texture per world unit.
        /// </summary>
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// Makes a sprite from a rectangle of the texture; the pivot is given as a share of the rectangle.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
        }
    }
}
