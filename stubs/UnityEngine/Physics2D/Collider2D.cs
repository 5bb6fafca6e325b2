// Stand-in for the Unity engine's 2D colliders: they hold their shape and settings; no physics world
// is simulated, so they touch nothing.
namespace UnityEngine
{
    /// <summary>
    /// Base of the 2D colliders.
    /// </summary>
    public class Collider2D : Behaviour
    {
        /// <summary>
        /// Whether the collider only reports overlaps instead of blocking.
        /// </summary>
        public bool isTrigger { get; set; }

        /// <summary>
        /// Offset of the shape from the object's position.
        /// </summary>
        public Vector2 offset { get; set; }

        /// <summary>
        /// Whether the shape is merged into a <see cref="CompositeCollider2D"/>.
        /// </summary>
        public bool usedByComposite { get; set; }

        /// <summary>
        /// World bounds of the shape.
        /// </summary>
        public Bounds bounds
        {
            get { return new Bounds(this.transform.position + (Vector3)this.offset, (Vector3)this.ShapeSize); }
        }

        internal virtual Vector2 ShapeSize
        {
            get { return Vector2.zero; }
        }

        /// <summary>
        /// Contacts of the collider: none.
        /// </summary>
        public int GetContacts(ContactPoint2D[] contacts)
        {
            return 0;
        }

        /// <summary>
        /// Colliders overlapping this one: none.
        /// </summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            return 0;
        }

        /// <summary>
        /// Whether the shape holds the point: never, since no shape is simulated.
        /// </summary>
        public bool OverlapPoint(Vector2 point)
        {
            return false;
        }
    }

    /// <summary>
    /// Rectangle collider.
    /// </summary>
    public sealed class BoxCollider2D : Collider2D
    {
        /// <summary>
        /// Width and height of the box.
        /// </summary>
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2 ShapeSize
        {
            get { return this.size; }
        }
    }

    /// <summary>
    /// Circle collider.
    /// </summary>
    public sealed class CircleCollider2D : Collider2D
    {
        /// <summary>
        /// Radius of the circle.
        /// </summary>
        public float radius { get; set; } = 0.5f;

        internal override Vector2 ShapeSize
        {
            get { return Vector2.one * (this.radius * 2f); }
        }
    }

    /// <summary>
    /// Polygon collider.
    /// </summary>
    public sealed class PolygonCollider2D : Collider2D
    {
    }

    /// <summary>
    /// Collider made of connected line segments.
    /// </summary>
    public sealed class EdgeCollider2D : Collider2D
    {
        /// <summary>
        /// Points of the segments.
        /// </summary>
        public Vector2[] points { get; set; } = new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
    }

    /// <summary>
    /// Collider merging the shapes of the colliders used by it.
    /// </summary>
    public sealed class CompositeCollider2D : Collider2D
    {
        /// <summary>
        /// Kind of shape the merged colliders make.
        /// </summary>
        public enum GeometryType
        {
            /// <summary>Hollow outlines.</summary>
            Outlines = 0,

            /// <summary>Filled polygons.</summary>
            Polygons = 1,
        }

        /// <summary>
        /// Kind of shape the merged colliders make.
        /// </summary>
        public GeometryType geometryType { get; set; }

        /// <summary>
        /// Smallest distance kept between vertices.
        /// </summary>
        public float vertexDistance { get; set; } = 0.0005f;
    }
}
