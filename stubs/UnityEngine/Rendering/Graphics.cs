// Stand-in for the Unity engine's Graphics, Gizmos and SortingLayer: nothing is drawn, so the calls
// do nothing beyond holding what is set.
namespace UnityEngine
{
    /// <summary>
    /// Drawing calls.
    /// </summary>
    public static class Graphics
    {
        /// <summary>
        /// Copies the source texture into the destination: nothing is drawn here.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        /// <summary>
        /// Copies the source texture into the destination through the material: nothing is drawn here.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    /// <summary>
    /// Editor drawing aids: nothing is drawn here.
    /// </summary>
    public static class Gizmos
    {
        /// <summary>
        /// Colour of the next shapes.
        /// </summary>
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Transform of the next shapes.
        /// </summary>
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>
        /// Draws a line.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        /// <summary>
        /// Draws a sphere outline.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        /// <summary>
        /// Draws a filled sphere.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        /// <summary>
        /// Draws a box outline.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    /// <summary>
    /// The project's sorting layers; none are defined here.
    /// </summary>
    public static class SortingLayer
    {
        /// <summary>
        /// Draw order of the sorting layer with the id (0 for every id, none being defined).
        /// </summary>
        public static int GetLayerValueFromID(int id)
        {
            return 0;
        }
    }
}
