// Stand-in for the Unity engine's 2D contact data: Collision2D, ContactPoint2D, ContactFilter2D and
// RaycastHit2D, plain holders of what a contact or hit would report.
namespace UnityEngine
{
    /// <summary>
    /// A collision handed to OnCollisionEnter2D and the like.
    /// </summary>
    public class Collision2D
    {
        /// <summary>
        /// The other collider.
        /// </summary>
        public Collider2D collider { get; set; }

        /// <summary>
        /// Contact points of the collision.
        /// </summary>
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];

        /// <summary>
        /// Copies the contact points into the array and returns how many were copied.
        /// </summary>
        public int GetContacts(ContactPoint2D[] contacts)
        {
            int count = Mathf.Min(contacts.Length, this.contacts.Length);
            System.Array.Copy(this.contacts, contacts, count);
            return count;
        }
    }

    /// <summary>
    /// A point where two colliders touch.
    /// </summary>
    public struct ContactPoint2D
    {
        /// <summary>
        /// World position of the contact.
        /// </summary>
        public Vector2 point { get; set; }

        /// <summary>
        /// Normal of the contact.
        /// </summary>
        public Vector2 normal { get; set; }

        /// <summary>
        /// The other collider.
        /// </summary>
        public Collider2D collider { get; set; }

        /// <summary>
        /// This side's collider.
        /// </summary>
        public Collider2D otherCollider { get; set; }
    }

    /// <summary>
    /// Filter of contact queries.
    /// </summary>
    public struct ContactFilter2D
    {
        /// <summary>
        /// Whether trigger colliders count.
        /// </summary>
        public bool useTriggers;

        /// <summary>
        /// Whether <see cref="layerMask"/> filters.
        /// </summary>
        public bool useLayerMask;

        /// <summary>
        /// Layers that count.
        /// </summary>
        public LayerMask layerMask;

        /// <summary>
        /// Filters by the layers.
        /// </summary>
        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            this.useLayerMask = true;
        }
    }

    /// <summary>
    /// Result of a 2D cast; false when nothing was hit.
    /// </summary>
    public struct RaycastHit2D
    {
        /// <summary>
        /// Collider hit, or null.
        /// </summary>
        public Collider2D collider { get; set; }

        /// <summary>
        /// Transform of the collider hit.
        /// </summary>
        public Transform transform
        {
            get { return this.collider != null ? this.collider.transform : null; }
        }

        /// <summary>
        /// World position of the hit.
        /// </summary>
        public Vector2 point { get; set; }

        /// <summary>
        /// Normal of the surface hit.
        /// </summary>
        public Vector2 normal { get; set; }

        /// <summary>
        /// Centre of the cast shape at the hit.
        /// </summary>
        public Vector2 centroid { get; set; }

        /// <summary>
        /// Distance from the origin to the hit.
        /// </summary>
        public float distance { get; set; }

        /// <summary>
        /// Share of the cast's length at the hit.
        /// </summary>
        public float fraction { get; set; }

        /// <summary>
        /// Whether something was hit.
        /// </summary>
        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }
}
