// Stand-in for the Unity engine's Rigidbody2D and its setting enums: holds its settings; nothing is
// simulated.
namespace UnityEngine
{
    /// <summary>
    /// 2D physics body.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        /// <summary>
        /// How the body moves.
        /// </summary>
        public RigidbodyType2D bodyType { get; set; }

        /// <summary>
        /// Whether the body is kinematic rather than dynamic.
        /// </summary>
        public bool isKinematic
        {
            get { return this.bodyType == RigidbodyType2D.Kinematic; }
            set { this.bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        /// <summary>
        /// Linear velocity.
        /// </summary>
        public Vector2 velocity { get; set; }

        /// <summary>
        /// Mass.
        /// </summary>
        public float mass { get; set; } = 1f;

        /// <summary>
        /// Scale of the gravity on the body.
        /// </summary>
        public float gravityScale { get; set; } = 1f;

        /// <summary>
        /// Frozen axes.
        /// </summary>
        public RigidbodyConstraints2D constraints { get; set; }

        /// <summary>
        /// How collisions are found.
        /// </summary>
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        /// <summary>
        /// When the body sleeps.
        /// </summary>
        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
    }

    /// <summary>
    /// How a 2D body moves.
    /// </summary>
    public enum RigidbodyType2D
    {
        /// <summary>Moved by forces.</summary>
        Dynamic = 0,

        /// <summary>Moved by its velocity only.</summary>
        Kinematic = 1,

        /// <summary>Never moves.</summary>
        Static = 2,
    }

    /// <summary>
    /// Frozen axes of a 2D body.
    /// </summary>
    [System.Flags]
    public enum RigidbodyConstraints2D
    {
        /// <summary>Nothing frozen.</summary>
        None = 0,

        /// <summary>Rotation frozen.</summary>
        FreezeRotation = 4,
    }

    /// <summary>
    /// How a 2D body finds collisions.
    /// </summary>
    public enum CollisionDetectionMode2D
    {
        /// <summary>At each step.</summary>
        Discrete = 0,

        /// <summary>Along the path between steps.</summary>
        Continuous = 1,
    }

    /// <summary>
    /// When a 2D body sleeps.
    /// </summary>
    public enum RigidbodySleepMode2D
    {
        /// <summary>Never.</summary>
        NeverSleep = 0,

        /// <summary>Awake at first.</summary>
        StartAwake = 1,
    }
}
