// Stand-in for the Unity engine's Image and RawImage: hold the sprite or texture shown and size the
// RectTransform to it on SetNativeSize; nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>
    /// UI element showing a sprite.
    /// </summary>
    public class Image : MaskableGraphic
    {
        private float fillAmountValue = 1f;

        /// <summary>
        /// Sprite shown.
        /// </summary>
        public Sprite sprite { get; set; }

        /// <summary>
        /// Share of the sprite shown when filled, 0 to 1.
        /// </summary>
        public float fillAmount
        {
            get { return this.fillAmountValue; }
            set { this.fillAmountValue = Mathf.Clamp01(value); }
        }

        /// <summary>
        /// Whether the sprite keeps its aspect ratio.
        /// </summary>
        public bool preserveAspect { get; set; }

        /// <summary>
        /// Sizes the RectTransform to the sprite's size in pixels.
        /// </summary>
        public void SetNativeSize()
        {
            if (this.sprite != null && this.rectTransform != null)
            {
                this.rectTransform.sizeDelta = this.sprite.rect.size;
            }
        }
    }

    /// <summary>
    /// UI element showing a texture.
    /// </summary>
    public class RawImage : MaskableGraphic
    {
        /// <summary>
        /// Texture shown.
        /// </summary>
        public Texture texture { get; set; }

        /// <summary>
        /// Sizes the RectTransform to the texture's size in pixels.
        /// </summary>
        public void SetNativeSize()
        {
            if (this.texture != null && this.rectTransform != null)
            {
                this.rectTransform.sizeDelta = new Vector2(this.texture.width, this.texture.height);
            }
        }
    }
}
