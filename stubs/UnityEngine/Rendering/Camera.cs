// Stand-in for the Unity engine's Camera: holds its settings and converts between world, viewport and
// screen points with orthographic maths; renders nothing.
namespace UnityEngine
{
    /// <summary>
    /// A view of the world.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// First enabled camera tagged "MainCamera", or null.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Half the height of the view in world units.
        /// </summary>
        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// Whether the view is orthographic.
        /// </summary>
        public bool orthographic { get; set; }

        /// <summary>
        /// Colour of the empty background.
        /// </summary>
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>
        /// Layers drawn.
        /// </summary>
        public int cullingMask { get; set; } = -1;

        /// <summary>
        /// Texture drawn into instead of the screen.
        /// </summary>
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Width of the view in pixels.
        /// </summary>
        public int pixelWidth
        {
            get { return this.targetTexture != null ? this.targetTexture.width : Screen.width; }
        }

        /// <summary>
        /// Height of the view in pixels.
        /// </summary>
        public int pixelHeight
        {
            get { return this.targetTexture != null ? this.targetTexture.height : Screen.height; }
        }

        private float Aspect
        {
            get { return this.pixelHeight > 0 ? (float)this.pixelWidth / this.pixelHeight : 1f; }
        }

        /// <summary>
        /// Viewport point (0..1 across the view, z the distance in front) of the world point.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(this.transform.rotation) * (position - this.transform.position);
            float height = 2f * this.orthographicSize;
            return new Vector3(local.x / (height * this.Aspect) + 0.5f, local.y / height + 0.5f, local.z);
        }

        /// <summary>
        /// Screen point in pixels of the world point.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = this.WorldToViewportPoint(position);
            return new Vector3(viewport.x * this.pixelWidth, viewport.y * this.pixelHeight, viewport.z);
        }

        /// <summary>
        /// World point of the screen point in pixels (z the distance in front).
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float height = 2f * this.orthographicSize;
            Vector3 local = new Vector3(
                (position.x / this.pixelWidth - 0.5f) * height * this.Aspect,
                (position.y / this.pixelHeight - 0.5f) * height,
                position.z);
            return this.transform.position + this.transform.rotation * local;
        }
    }
}
