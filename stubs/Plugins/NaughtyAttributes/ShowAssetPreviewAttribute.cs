// Replaces NaughtyAttributes' ShowAssetPreviewAttribute (NaughtyAttributes): an inspector preview (editor only).
using System;

namespace NaughtyAttributes
{
    /// <summary>
    /// Marks a field whose asset the editor previews at the given size; no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ShowAssetPreviewAttribute : Attribute
    {
        /// <summary>
        /// Sets the preview size in pixels.
        /// </summary>
        public ShowAssetPreviewAttribute(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>Preview width in pixels.</summary>
        public int Width { get; }

        /// <summary>Preview height in pixels.</summary>
        public int Height { get; }
    }
}
