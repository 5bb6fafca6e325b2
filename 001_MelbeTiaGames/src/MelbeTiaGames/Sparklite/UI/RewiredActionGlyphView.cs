namespace MelbeTiaGames.Sparklite.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Shows the glyph of a controller button or key (and its frame), e.g. beside a prompt.
    /// </summary>
    public class RewiredActionGlyphView : RBMonoBehaviour
    {
        [SerializeField]
        [Tooltip("The Image that shows the glyph.")]
        private Image glyphImage;

        [SerializeField]
        [Tooltip("Optional Image that shows the glyph's frame.")]
        private Image frameImage;

        private RewiredGlyphMapping glyphToView;

        /// <summary>
        /// Gets the Image that shows the glyph.
        /// </summary>
        public Image GlyphImage
        {
            get { return this.glyphImage; }
        }

        /// <summary>
        /// Gets or sets the glyph shown; null shows none.
        /// </summary>
        public RewiredGlyphMapping GlyphToView
        {
            get
            {
                return this.glyphToView;
            }

            set
            {
                this.glyphToView = value;
                this.glyphImage.sprite = value != null ? value.Glyph : null;
                if (this.frameImage != null)
                {
                    this.frameImage.sprite = value != null ? value.Frame : null;
                }
            }
        }
    }
}
