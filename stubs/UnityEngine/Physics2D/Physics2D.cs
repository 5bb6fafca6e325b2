// Stand-in for the Unity engine's Physics2D: no physics world is simulated, so every query finds
// nothing.
namespace UnityEngine
{
    /// <summary>
    /// 2D physics queries and settings.
    /// </summary>
    public static class Physics2D
    {
        /// <summary>
        /// Mask of the layers that the layer collides with (all of them).
        /// </summary>
        public static int GetLayerCollisionMask(int layer)
        {
            return -1;
        }

        /// <summary>
        /// Makes the two colliders ignore each other; nothing collides here anyway.
        /// </summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
        }

        /// <summary>
        /// Colliders that hold the point: none.
        /// </summary>
        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = -1)
        {
            return 0;
        }

        /// <summary>
        /// Colliders that hold the point: none.
        /// </summary>
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = -1)
        {
            return new Collider2D[0];
        }

        /// <summary>
        /// Colliders inside the circle: none.
        /// </summary>
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = -1)
        {
            return 0;
        }

        /// <summary>
        /// Colliders inside the circle: none.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1)
        {
            return new Collider2D[0];
        }

        /// <summary>
        /// First collider along the ray: none.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1)
        {
            return default(RaycastHit2D);
        }

        /// <summary>
        /// Colliders along the ray: none.
        /// </summary>
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = -1)
        {
            return 0;
        }

        /// <summary>
        /// First collider along the swept circle: none.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1)
        {
            return default(RaycastHit2D);
        }

        /// <summary>
        /// Colliders along the swept circle: none.
        /// </summary>
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = -1)
        {
            return 0;
        }

        /// <summary>
        /// Colliders along the line: none.
        /// </summary>
        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = -1)
        {
            return 0;
        }
    }
}
