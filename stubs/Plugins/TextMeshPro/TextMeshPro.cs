// Replaces TextMesh Pro's TextMeshPro (TMPro): text drawn in the world.
namespace TMPro
{
    /// <summary>
    /// Text drawn as a mesh on a world object.
    /// </summary>
    public class TextMeshPro : TMP_Text
    {
    }
}
