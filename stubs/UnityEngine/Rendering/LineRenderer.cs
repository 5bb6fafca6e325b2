// Stand-in for the Unity engine's LineRenderer: holds its points and width; draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// Renderer of a line through points.
    /// </summary>
    public sealed class LineRenderer : Renderer
    {
        private readonly Vector3[] positions = new Vector3[2];

        /// <summary>
        /// Scale of the line's width.
        /// </summary>
        public float widthMultiplier { get; set; } = 1f;

        /// <summary>
        /// Whether the points are in world space.
        /// </summary>
        public bool useWorldSpace { get; set; } = true;

        /// <summary>
        /// Sets the point at the index.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < this.positions.Length)
            {
                this.positions[index] = position;
            }
        }
    }
}
