// Replaces TextMesh Pro's TextMeshProUGUI (TMPro): text on a UI canvas.
namespace TMPro
{
    /// <summary>
    /// Text drawn by the UI (a graphic on a RectTransform).
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
