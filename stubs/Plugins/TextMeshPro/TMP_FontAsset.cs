// Replaces TextMesh Pro's TMP_FontAsset (TMPro): a font asset, only referenced.
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A font asset; it carries no glyph data here.
    /// </summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
