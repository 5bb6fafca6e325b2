// Replaces TextMesh Pro's TMP_Text (TMPro): the text component base; it holds text and style, renders nothing.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Text with its font, size, style and visible-character limit. Colour and alpha come from
    /// <see cref="Graphic.color"/>. Layout sizes are estimates from the character count and font size.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex RichTextTag = new Regex("<[^<>]*>");

        private string textValue = string.Empty;
        private string plainText = string.Empty;

        /// <summary>The text, rich-text tags included.</summary>
        public string text
        {
            get
            {
                return this.textValue;
            }

            set
            {
                this.textValue = value ?? string.Empty;
                this.plainText = RichTextTag.Replace(this.textValue, string.Empty);
                this.textInfo.characterCount = this.plainText.Length;
            }
        }

        /// <summary>Layout facts about the text.</summary>
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        /// <summary>Point size of the font.</summary>
        public float fontSize { get; set; } = 36f;

        /// <summary>Smallest size auto-sizing may pick.</summary>
        public float fontSizeMin { get; set; } = 18f;

        /// <summary>Largest size auto-sizing may pick.</summary>
        public float fontSizeMax { get; set; } = 72f;

        /// <summary>Whether the size is picked to fit the box.</summary>
        public bool enableAutoSizing { get; set; }

        /// <summary>Bold / italic style.</summary>
        public FontStyle fontStyle { get; set; }

        /// <summary>Alignment of the text in its box.</summary>
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        /// <summary>The font.</summary>
        public TMP_FontAsset font { get; set; }

        /// <summary>The material the font renders with.</summary>
        public Material fontMaterial { get; set; }

        /// <summary>How many characters are shown (typewriter effects); layout still counts them all.</summary>
        public int maxVisibleCharacters { get; set; } = 99999;

        /// <summary>
        /// Estimated width for the text on one line per line break: half the font size per character of the
        /// longest line, tags excluded.
        /// </summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in this.plainText.Split('\n'))
                {
                    longest = Math.Max(longest, line.Length);
                }

                return longest * this.fontSize * 0.5f;
            }
        }

        /// <summary>
        /// Estimated height: 1.2 times the font size per line.
        /// </summary>
        public float preferredHeight => this.plainText.Split('\n').Length * this.fontSize * 1.2f;

        /// <summary>
        /// Rebuilds the text mesh; nothing to rebuild here, <see cref="textInfo"/> is always current.
        /// </summary>
        public void ForceMeshUpdate()
        {
        }
    }
}
