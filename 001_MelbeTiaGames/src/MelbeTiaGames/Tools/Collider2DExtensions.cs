namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Finds what a collider belongs to. A WorldObject keeps its colliders on itself or on child
    /// objects; its "master" is the WorldObject.
    /// </summary>
    public static class Collider2DExtensions
    {
        /// <summary>
        /// Gets the WorldObject the collider belongs to: the nearest on its object or parents, or
        /// null.
        /// </summary>
        public static WorldObject GetMasterWorldObject(this Collider2D collider)
        {
            return collider.gameObject.GetRootWorldObject();
        }

        /// <summary>
        /// Gets the object of the collider's WorldObject, or the collider's own object when it
        /// belongs to none.
        /// </summary>
        public static GameObject GetMasterGameObject(this Collider2D collider)
        {
            WorldObject master = collider.GetMasterWorldObject();
            return master != null ? master.gameObject : collider.gameObject;
        }

        /// <summary>
        /// Draws the collider's bounds, moved by <paramref name="offset"/>, in the scene view.
        /// </summary>
        public static void DebugDrawWithOffset(this Collider2D collider, Color color, Vector3 offset)
        {
            Bounds bounds = collider.bounds;
            Vector3 min = bounds.min + offset;
            Vector3 max = bounds.max + offset;
            Debug.DrawLine(new Vector3(min.x, min.y), new Vector3(max.x, min.y), color);
            Debug.DrawLine(new Vector3(max.x, min.y), new Vector3(max.x, max.y), color);
            Debug.DrawLine(new Vector3(max.x, max.y), new Vector3(min.x, max.y), color);
            Debug.DrawLine(new Vector3(min.x, max.y), new Vector3(min.x, min.y), color);
        }
    }
}
