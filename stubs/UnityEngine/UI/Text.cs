// Stand-in for the Unity engine's UI Text and FontStyle: holds the text shown; nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>
    /// UI element showing text.
    /// </summary>
    public class Text : MaskableGraphic
    {
        /// <summary>
        /// Text shown.
        /// </summary>
        public string text { get; set; } = string.Empty;
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Style of a font.
    /// </summary>
    public enum FontStyle
    {
        /// <summary>Plain.</summary>
        Normal = 0,

        /// <summary>Bold.</summary>
        Bold = 1,

        /// <summary>Italic.</summary>
        Italic = 2,

        /// <summary>Bold and italic.</summary>
        BoldAndItalic = 3,
    }
}
