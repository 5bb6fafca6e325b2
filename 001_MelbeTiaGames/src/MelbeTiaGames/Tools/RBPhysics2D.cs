namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// The game's physics queries. All physics lives in one 2D plane, so the depth bounds the
    /// callers pass are accepted and not needed; hitTriggers is whether trigger colliders count.
    /// </summary>
    public static class RBPhysics2D
    {
        public static RaycastHit2D RayCast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Physics2D.Raycast(origin, direction, distance, layerMask);
        }

        public static int RayCastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return Physics2D.RaycastNonAlloc(origin, direction, results, distance, layerMask);
        }

        public static int RayCastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask, float minDepth, float maxDepth)
        {
            return Physics2D.RaycastNonAlloc(origin, direction, results, distance, layerMask);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return Physics2D.CircleCast(origin, radius, direction, distance, layerMask);
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return Physics2D.CircleCastNonAlloc(origin, radius, direction, results, distance, layerMask);
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask, bool hitTriggers, float minDepth, float maxDepth)
        {
            return RBPhysics2D.WithoutTriggers(hitTriggers, results, Physics2D.CircleCastNonAlloc(origin, radius, direction, results, distance, layerMask));
        }

        public static int LineCastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask)
        {
            return Physics2D.LinecastNonAlloc(start, end, results, layerMask);
        }

        public static int LineCastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask, bool hitTriggers)
        {
            return RBPhysics2D.WithoutTriggers(hitTriggers, results, Physics2D.LinecastNonAlloc(start, end, results, layerMask));
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Physics2D.OverlapCircleAll(point, radius, layerMask);
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            return Physics2D.OverlapCircleNonAlloc(point, radius, results, layerMask);
        }

        /// <summary>
        /// Casts a ray from <paramref name="origin"/> to the centre of <paramref name="target"/>
        /// and gets where it meets that collider, ignoring any other; no hit when it does not.
        /// </summary>
        public static RaycastHit2D RayCastToTargetCollider(Vector2 origin, Collider2D target)
        {
            Vector2 toTarget = (Vector2)target.bounds.center - origin;
            RaycastHit2D[] hits = new RaycastHit2D[16];
            int count = Physics2D.RaycastNonAlloc(origin, toTarget.normalized, hits, toTarget.magnitude, 1 << target.gameObject.layer);
            for (int i = 0; i < count; i++)
            {
                if (hits[i].collider == target)
                {
                    return hits[i];
                }
            }

            return default(RaycastHit2D);
        }

        /// <summary>
        /// Drops the trigger hits from the first <paramref name="count"/> results unless they are
        /// wanted, and gets how many remain.
        /// </summary>
        private static int WithoutTriggers(bool hitTriggers, RaycastHit2D[] results, int count)
        {
            if (hitTriggers)
            {
                return count;
            }

            int kept = 0;
            for (int i = 0; i < count; i++)
            {
                if (results[i].collider == null || !results[i].collider.isTrigger)
                {
                    results[kept++] = results[i];
                }
            }

            for (int i = kept; i < count; i++)
            {
                results[i] = default(RaycastHit2D);
            }

            return kept;
        }
    }
}
