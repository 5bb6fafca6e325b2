/*
 * Serves per-surface settings and finds which surface lies under a game-space point. Settings live
 * in a list keyed by SurfaceID. The lookup casts down onto the height map, gathers trigger
 * colliders at the hit point whose master object carries a SurfaceOverride, and returns the
 * topmost one by sorting layer and order, with its object through the out parameter; otherwise it
 * reports Grass and a null object.
 */
using System;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Stores and serves all the data for the Surface types in the game.
/// </summary>
public class SurfaceManager : Singleton<SurfaceManager>
{
    /// <summary>
    /// Data about the Surfaces.
    /// </summary>
    [Serializable]
    public class SurfaceData
    {
        [SerializeField]
        [BackingFieldTooltip]
        private float movementScalar = 1f;

        [SerializeField]
        [BackingFieldTooltip]
        private float frictionScalar = 1f;

        [SerializeField]
        [BackingFieldTooltip]
        private DamageInfo damage;

        [SerializeField]
        [BackingFieldTooltip]
        private BuffTemplate buffTemplate;

        [SerializeField]
        [BackingFieldTooltip]
        private FX enterFX;

        [SerializeField]
        [BackingFieldTooltip]
        private FX stayFX;

        [SerializeField]
        [BackingFieldTooltip]
        private FX exitFX;

        public float MovementScalar
        {
            get { return this.movementScalar; }
        }

        public float FrictionScalar
        {
            get { return this.frictionScalar; }
        }

        public DamageInfo Damage
        {
            get { return this.damage; }
        }

        public BuffTemplate BuffTemplate
        {
            get { return this.buffTemplate; }
        }

        public FX EnterFX
        {
            get { return this.enterFX; }
        }

        public FX StayFX
        {
            get { return this.stayFX; }
        }

        public FX ExitFX
        {
            get { return this.exitFX; }
        }
    }

    [Serializable]
    private class EnumKeyedListSurfaceData : EnumKeyedList<SurfaceData>
    {
    }

    /// <summary>
    /// OverlapPointNonAlloc fills this shared buffer, so at most 25 colliders are examined per
    /// query and any beyond that are not seen.
    /// </summary>
    private const int MaxNumContactsToReport = 25; // Expect no more than 25 contacts on a single object at a time
    private Collider2D[] overlapResults = new Collider2D[MaxNumContactsToReport];

    [SerializeField, EnumKey(typeof(SurfaceID)), Tooltip("Data for the surfaces in the game.")]
    private EnumKeyedListSurfaceData surfaceData;

    public SurfaceData GetSurfaceData(SurfaceID surfaceID)
    {
        return this.surfaceData[surfaceID];
    }

    /// <summary>
    /// Gets the surface at the provided position (expected in game space).
    /// </summary>
    /// <returns>The surface ID.</returns>
    public SurfaceID GetSurfaceBelowPosition(TopDown2DVector position, out GameObject overrideSurfaceObject)
    {
        HeightMapCastHit hitResult = WorldPhysics.ZCastAtGamePoint(position, float.NegativeInfinity);
        if (hitResult.IsHit)
        {
            // Overlaps are tested at the point the cast hit, not at the original position.
            TopDown2DVector checkPosition = hitResult.Position2D;

            // Detect surface overrides.
            // Get all overlapping surface overrides, and then determine the one to use by 
            // which rendering layer and order in layer it is on. Probably not the best, but it works for now.
            GameObject overrideObjectWithTopmostSortingLayer = null;
            int mostRenderLayer = int.MinValue;
            int mostOrderInLayer = int.MinValue;
            // Returned only when an override was found, so Default never reaches the caller from
            // this path.
            SurfaceID overrideSurfaceID = SurfaceID.Default;

            // The layer mask is a fixed value, so only colliders on its layers are considered.
            int overlapCount = Physics2D.OverlapPointNonAlloc(
                checkPosition.WorldSpaceVector,
                this.overlapResults,
                285217025);

            for (int i = 0; i < overlapCount; ++i)
            {
                Collider2D overlapResult = this.overlapResults[i];
                // Non-trigger colliders are skipped even if their object has a SurfaceOverride.
                if (overlapResult.isTrigger)
                {
                    // The override is looked up on the master object, not on the collider's own
                    // object.
                    GameObject master = overlapResult.GetMasterGameObject();
                    SurfaceOverride surfaceOverride = master.GetComponent<SurfaceOverride>();
                    if (surfaceOverride != null)
                    {
                        if (surfaceOverride.Renderer != null)
                        {
                            // GetLayerValueFromID gives the layer's place in the sorting order, so
                            // the comparison follows draw order rather than the raw ID.
                            int renderLayer = SortingLayer.GetLayerValueFromID(surfaceOverride.Renderer.sortingLayerID);
                            int orderInLayer = surfaceOverride.Renderer.sortingOrder;
                            // Sorting layer ranks first and order in layer breaks ties: layer 2
                            // order 7 beats layer 2 order 5, and any layer 3 override beats both;
                            // equal keys keep the one met first.
                            if (renderLayer > mostRenderLayer || (renderLayer == mostRenderLayer && orderInLayer > mostOrderInLayer))
                            {
                                mostRenderLayer = renderLayer;
                                mostOrderInLayer = orderInLayer;
                                overrideObjectWithTopmostSortingLayer = master;
                                overrideSurfaceID = surfaceOverride.SurfaceID;
                            }
                        }
                        else
                        {
                            // An override without a renderer replaces the current choice as soon
                            // as it is met, without changing the recorded layer and order that
                            // later overrides are compared against.
                            overrideObjectWithTopmostSortingLayer = master;
                            overrideSurfaceID = surfaceOverride.SurfaceID;
                        }
                    }
                }
            }

            if (overrideObjectWithTopmostSortingLayer != null)
            {
                overrideSurfaceObject = overrideObjectWithTopmostSortingLayer;
                return overrideSurfaceID;
            }
        }

        // Reached when the cast misses or no override was found at the hit point.
        overrideSurfaceObject = null;
        return SurfaceID.Grass;
    }

    /// <summary>
    /// Get the surface below the provided position.
    /// </summary>
    /// <returns>The surface ID.</returns>
    public SurfaceID GetSurfaceBelowPosition(TopDown2DVector position)
    {
        GameObject overrideSurfaceObject;
        // Drops the override object and returns only the ID.
        return this.GetSurfaceBelowPosition(position, out overrideSurfaceObject);
    }
}
