// Stand-in for the Unity engine's Mesh, MeshFilter and MeshRenderer: hold their data; draw nothing.
namespace UnityEngine
{
    /// <summary>
    /// Triangles with their vertex data.
    /// </summary>
    public sealed class Mesh : Object
    {
        /// <summary>
        /// Vertex positions.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];

        /// <summary>
        /// Vertex indices, three a triangle.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];

        /// <summary>
        /// Vertex normals.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];

        /// <summary>
        /// Vertex texture coordinates.
        /// </summary>
        public Vector2[] uv { get; set; } = new Vector2[0];
    }

    /// <summary>
    /// Holds the mesh that the object's <see cref="MeshRenderer"/> draws.
    /// </summary>
    public sealed class MeshFilter : Component
    {
        /// <summary>
        /// Mesh drawn.
        /// </summary>
        public Mesh mesh { get; set; }
    }

    /// <summary>
    /// Renderer of the object's mesh.
    /// </summary>
    public sealed class MeshRenderer : Renderer
    {
    }
}
