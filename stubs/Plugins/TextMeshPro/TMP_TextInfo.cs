// Replaces TextMesh Pro's TMP_TextInfo (TMPro): layout facts about a text.
namespace TMPro
{
    /// <summary>
    /// Facts about a laid-out text.
    /// </summary>
    public class TMP_TextInfo
    {
        /// <summary>Number of characters in the text, rich-text tags excluded.</summary>
        public int characterCount;
    }
}
