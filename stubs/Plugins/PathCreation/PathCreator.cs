// Replaces PathCreation's PathCreator: a behaviour holding a path.
using UnityEngine;

namespace PathCreation
{
    /// <summary>
    /// Holds the path placed in a scene. The host or a test sets it, for example
    /// <c>creator.path = new VertexPath(points, true)</c>; until then the path has no points.
    /// </summary>
    public class PathCreator : MonoBehaviour
    {
        private VertexPath vertexPath;

        /// <summary>
        /// The path, in world space.
        /// </summary>
        public VertexPath path
        {
            get
            {
                return this.vertexPath ?? (this.vertexPath = new VertexPath(new Vector3[0], false));
            }

            set
            {
                this.vertexPath = value;
            }
        }
    }
}
