using MelbeTiaGames.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Keeps references to all the Tilemaps that make up this level
/// </summary>
public class MasterTilemaps : RBMonoBehaviour, ISerializationCallbackReceiver
{
    // Declare whose order must match the Tilemap stack from top-bottom in Unity
    public enum LayerID
    {
        /// <summary>
        /// Index values double as positions in tilemapLayers and as sorting orders, so reordering
        /// or inserting a member shifts every layer's draw order and breaks copying from prefabs
        /// built with the old order.
        /// </summary>
        AllTiles = 0,   // The Tilemap with all full-size tiles in the map
        HackDiagonals = 1,  // Tilemap that holds additional tiles which are NOT walkable with additional height on top, used for hacking collider shapes (see RoomGenerator.HackDiagonalPassabilityCollider)
        TopTrim = 2,    // The Tilemap with trim tiles going to the top of the room
        BottomTrim = 3, // The Tilemap with trim on the bottom of wall tiles
    }

    [Serializable]
    private class TilemapAtSurface
    {
        [SerializeField] private SurfaceID surfaceID;
        [SerializeField] private Tilemap tilemap;

        public SurfaceID SurfaceID
        {
            get { return this.surfaceID; }
            set { this.surfaceID = value; }
        }
        public Tilemap Tilemap
        {
            get { return this.tilemap; }
            set { this.tilemap = value; }
        }
    }

    /// <summary>
    /// Surface tilemaps take sorting order StartingSortOrderForSurfaces plus the index in this
    /// array, so the array order sets their draw order above the ground layers.
    /// </summary>
    private static readonly SurfaceID[] AllSurfaceIDs = (SurfaceID[])Enum.GetValues(typeof(SurfaceID));

    // Reference to the root Tilemaps of the level
    [SerializeField] private Tilemap[] tilemapLayers;
    [SerializeField] private TilemapAtSurface[] surfaceTilemapLayersSerialized;
    [SerializeField] private Transform surfaceTilemapLayerContainer;

    /// <summary>
    /// Rebuilt from surfaceTilemapLayersSerialized in OnAfterDeserialize, because Unity does not
    /// serialize dictionaries.
    /// </summary>
    private Dictionary<SurfaceID, Tilemap> surfaceTilemapLayers;

    public bool IsRefreshingTiles { get; private set; }

    /// <summary>
    /// Lazily builds the ground and surface tilemaps when the array is null, so reading this
    /// property can create GameObjects.
    /// </summary>
    private Tilemap[] TilemapLayers
    {
        get
        {
            if (this.tilemapLayers == null)
            {
                this.CreateEmptyTilemapsForLayers();
            }
            return this.tilemapLayers;
        }
    }

    /// <summary>
    /// Surface sorting orders start just past the ground layers, so every surface draws above every
    /// ground layer.
    /// </summary>
    private int StartingSortOrderForSurfaces
    {
        get { return this.TilemapLayers.Length; }
    }

    /// <summary>
    /// Copies all of the non-empty MasterTiles from another MasterTilemaps, offset at a certain coord.
    /// Only copies a tile from the other MasterTilemap if there is no tile present at that
    /// coordinate in this MasterTilemap at a depth equal to or higher than the incoming tile.
    /// </summary>
    public void CopyMasterTilesIn(Vector3Int offset, MasterTilemaps otherMasterTiles)
    {
        if (otherMasterTiles == null)
        {
            return;
        }

        // Layers are copied index by index, so both sides must have been built from the same
        // LayerID enum.
        if (this.TilemapLayers.Length != otherMasterTiles.TilemapLayers.Length)
        {
            throw new ArgumentException(string.Format(
                "Can't copy master tiles from [{1}] into this MasterTilemap [{0}] because the two tilemaps have a different number of TilemapLayers. The TilemapLayers enum may have been resized without updating all prefab references to tilemaps.",
                otherMasterTiles.name, this.name));
        }

        // The merged set is built on the BottomTrim contents, and keys already there keep their
        // BottomTrim tile.
        TilemapContents bottomTrimLayer = this.GetTilemapLayer(LayerID.BottomTrim).GetAllNonEmptyTiles();
        foreach (KeyValuePair<Vector3Int, TileBase> tile in this.GetTilemapLayer(LayerID.TopTrim).GetAllNonEmptyTiles())
        {
            // Most tiles on these two layers will be the same, so we can ignore tiles in this map and only add the unique ones.
            // This primarily helps fix a problem with connecting rooms were we couldn't clear extraneous tiles.
            if (!bottomTrimLayer.ContainsKey(tile.Key))
            {
                bottomTrimLayer.Add(tile.Key, tile.Value);
            }
        }

        // Now that we have a proper set of all tiles we want to try to clear (The combined set of both trim layers,)
        // we want to filter that down to the tiles we actually should remove. We only want to remove tiles where
        // the tiles removed are on top of tiles that will not be replaced. If you remove the tiles at the connection spot,
        // but the tiles at another height are still there, you'll never be able to walk across the connection.
        //
        // NOTE: This process assumes we will replace tiles at the correct height (we reset the height of all tiles extending a room
        // to the same height, so this isn't entirely unreasonable at the moment). If we are to support connecting entranceways
        // using tilization of height variants of a tile (like how we extend walls upwards) that removing this assumption will
        // be a must.
        List<Vector3Int> tilesToResetHeightOnPositions = new List<Vector3Int>();

        // Actually go through the list individually and check if we have a non-empty tile below it that will get overwritten.
        foreach (KeyValuePair<Vector3Int, TileBase> ttr in bottomTrimLayer)
        {
            // Get the tile position of this one in other (the other MasterTilemap that is being added) masterTiles local space.
            // We can convert the vector3Int into local by subtracting the offset to scaled tiles.
            Vector3Int localOtherTilePos = ttr.Key - offset;

            // The incoming room's ground depth is read in its own local space, hence the offset is
            // subtracted first.
            int depthOfCollisionInOther = otherMasterTiles.GetTilemapLayer(LayerID.AllTiles).GetClosestDepth(localOtherTilePos.GetXY());

            // Trim is cleared only where the incoming ground reaches at least the trim's depth,
            // since that ground will cover the spot; clearing trim elsewhere would leave a gap in
            // the wall.
            if (depthOfCollisionInOther >= ttr.Key.z)
            {
                tilesToResetHeightOnPositions.Add(ttr.Key);
            }
        }

        // For now, we don't have the interleaving of height+1 tiles (like we could in theory have like a tree that is 32 tall.)
        // We can simply just clear all the tiles at this position/height (basically resetting back to 16 height).
        TileBase[] emptyTiles = new TileBase[tilesToResetHeightOnPositions.Count];
        // Parallel arrays of equal length, with null tiles, so each listed position is emptied on
        // both trim layers.
        this.GetTilemapLayer(LayerID.BottomTrim).SetTiles(tilesToResetHeightOnPositions.ToArray(), emptyTiles);
        this.GetTilemapLayer(LayerID.TopTrim).SetTiles(tilesToResetHeightOnPositions.ToArray(), emptyTiles);

        // Copy all other tilemaps that this one has.
        for (int layer = 0; layer < otherMasterTiles.tilemapLayers.Length; layer++)
        {
            // Reads the raw field, not TilemapLayers, so the other map never builds empty layers
            // as a side effect of being read.
            Tilemap otherMasterTilemapLayer = otherMasterTiles.tilemapLayers[layer];
            if (otherMasterTilemapLayer == null)
            {
                // Just cause the prefab has a tilemap, don't mean we have one
                // The current tile layers are but a subset of the possible surfaces
                continue;
            }

            if (this.TilemapLayers[layer] == null)
            {
                // A layer missing here is created on demand with the same sorting order as its
                // index.
                this.TilemapLayers[layer] = this.CreateTilemapLayer(layer, otherMasterTilemapLayer.gameObject.name);
            }

            this.TilemapLayers[layer].OverwriteTilesAtAllDepths(otherMasterTilemapLayer, offset);
        }

        for (int surface = 0; surface < AllSurfaceIDs.Length; surface++)
        {
            SurfaceID surfaceID = AllSurfaceIDs[surface];
            // NONE never has a tilemap, so it is skipped both here and wherever surfaces are
            // built.
            if (surfaceID == SurfaceID.NONE)
            {
                continue;
            }

            Tilemap otherMasterTilemapLayer = otherMasterTiles.GetSurfaceTilemapLayer(surfaceID);
            if (otherMasterTilemapLayer == null)
            {
                // Just cause the prefab has a tilemap, don't mean we have one
                // The current tile layers are but a subset of the possible surfaces
                continue;
            }

            // This step is repeated in AddSurfaceCollisionToTilemap, but is necessary because the collision shape can' t
            // be properly calculated until the last tile is copied, at which point this call should be entirely skipped
            if (!this.surfaceTilemapLayers.ContainsKey(surfaceID))
            {
                // Uses the same order formula as CreateEmptySurfaceTilemaps, so a surface created
                // late still sorts in place.
                Tilemap surfaceTilemap = this.CreateTilemapLayer((this.StartingSortOrderForSurfaces + surface),
                    otherMasterTilemapLayer.gameObject.name);
                this.surfaceTilemapLayers.Add(surfaceID, surfaceTilemap);
            }

            this.surfaceTilemapLayers[surfaceID].OverwriteTilesAtAllDepths(otherMasterTilemapLayer, offset);
        }
    }

    /// <summary>
    /// Adds colliders to each of the Layers so that the Player cannot walk through
    /// tiles. These colliders should be added after copying, because we want the
    /// colliders to be a single shape and not a collection of collider boxes
    /// </summary>
    public void GenerateCollision()
    {
        Tilemap allTiles = this.GetTilemapLayer(LayerID.AllTiles);
        // Run only after all copying so each layer gets one composite collider, not one per copied
        // piece. Ground is solid, on physics layer 8.
        this.AddCollisionToTilemap(allTiles, false, 8);

        // Generate collision on each surface separately
        foreach (KeyValuePair<SurfaceID, Tilemap> surfaceLayer in this.surfaceTilemapLayers)
        {
            this.AddSurfaceCollisionToTilemap(surfaceLayer.Value, surfaceLayer.Key);
        }
    }

    /// <summary>
    /// Extend tiles around the room to create large oceans/void space around the main room.
    /// NOTE: This is here because it's much more efficient to do this before the per room
    ///     collision generation happens. We also do it once at the end of the room generation
    ///     and do not use it during room hacking.
    /// </summary>
    public void GenerateBorderTiles(BoundsInt roomBounds, int yOffset, int borderWidth = 1)
    {
        Tilemap allTiles = this.GetTilemapLayer(LayerID.AllTiles);
        BoundsInt bounds = roomBounds;
        bounds.position = new Vector3Int(bounds.position.x, bounds.position.y + yOffset, bounds.position.z);
        // The yOffset shifts only the bounds used here; roomBounds from the caller is left
        // unchanged.
        allTiles.ExtendTilesAsBorder(bounds, borderWidth);

        // Clear the bottom-most trim layer row to avoid white outline at the bottom connections, or if there is no
        // wall, like the ocean
        Tilemap topTrim = this.GetTilemapLayer(LayerID.TopTrim);
        // Inclusive of xMax, so one column past the bounds is cleared as well.
        for (int x = bounds.xMin; x <= bounds.xMax; x++)
        {
            // Get the position of the first tile in this row, one below the bottom
            Vector2Int tilePosition = new Vector2Int(x, bounds.yMin - 1);
            // Only the closest tile in the column below the room is removed, not the whole stack
            // of depths.
            int depth = topTrim.GetClosestDepth(tilePosition);
            topTrim.SetTile(new Vector3Int(tilePosition.x, tilePosition.y, depth), null);
        }
    }

    /// <summary>
    /// Gets the Tilemap Layer at specified layer.
    /// </summary>
    public Tilemap GetTilemapLayer(LayerID layerID)
    {
        int index = (int)layerID;
        if (this.TilemapLayers == null || index < 0 || index >= this.TilemapLayers.Length)
        {
            // The formatted message is built but not logged; callers only see the null return.
            string.Format("Trying to GetTilemapLayer at an index ({0}) that doesn't exist in the MasterTiles. Returning null.", index);
            return null;
        }

        // Indexes the raw field after the TilemapLayers check above has filled it in if it was
        // null.
        return this.tilemapLayers[index];
    }

    public Tilemap GetSurfaceTilemapLayer(SurfaceID surfaceID)
    {
        // Surfaces the map never created or copied return null, so callers must check for it.
        if (!this.surfaceTilemapLayers.ContainsKey(surfaceID))
        {
            string.Format("Trying to GetSurfaceTilemapLayer for SurfaceID ({0}) that doesn't exist in the MasterTiles. Returning null.", surfaceID);
            return null;
        }

        return this.surfaceTilemapLayers[surfaceID];
    }

    /// <summary>
    /// Find the first valid tile in all layers on this position, from highest to lowest layer
    /// </summary>
    public TileBase GetFrontmostTileAtCoordinate(Vector2Int coordinate)
    {
        // Goes from the last surface to the first, so a later SurfaceID hides an earlier one;
        // ground is the fallback.
        for (int surface = AllSurfaceIDs.Length - 1; surface >= 0; surface--)
        {
            SurfaceID surfaceID = AllSurfaceIDs[surface];
            if (surfaceID == SurfaceID.NONE)
            {
                continue;
            }

            // Surfaces this map never created or copied have no tilemap and are skipped.
            Tilemap surfaceTilemap;
            if (!this.surfaceTilemapLayers.TryGetValue(surfaceID, out surfaceTilemap))
            {
                continue;
            }

            TileBase tileOnSurface = surfaceTilemap.GetFrontmostTile(coordinate);
            if (tileOnSurface != null)
            {
                return tileOnSurface;
            }
        }

        return this.GetTilemapLayer(LayerID.AllTiles).GetFrontmostTile(coordinate);
    }

    /// <summary>
    /// Create Tilemap GameObjects on this GameObject if they don't already exist
    /// </summary>
    public void CreateEmptyTilemapsForLayers()
    {
        this.CreateEmptyGroundTilemaps();
        // Needs tilemapLayers filled by the previous line, because surfaces sort after the ground
        // layers.
        this.CreateEmptySurfaceTilemaps(this.tilemapLayers.Length);
    }

    /// <summary>
    /// Calls <see cref="Tilemap.RefreshAllTiles"/> on all stored Tilemaps.
    /// This can be useful to use prior to a lengthy computation (e.g. before path testing/search)
    /// to initially load all Tile visuals at once before repeated checks without visuals.
    /// </summary>
    public void RefreshAllTiles()
    {
        foreach (Tilemap layer in this.tilemapLayers)
        {
            layer.RefreshAllTiles();
        }

        foreach (KeyValuePair<SurfaceID, Tilemap> surfaceLayer in this.surfaceTilemapLayers)
        {
            surfaceLayer.Value.RefreshAllTiles();
        }
    }

    /// <summary>
    /// Async version that refreshes <see cref="Tilemap.RefreshAllTiles"/> on each layer during subsequent frames.
    /// </summary>
    public void RefreshAllTilesAsync()
    {
        this.StartCoroutine(this.RefreshAllLayers());
    }

    private IEnumerator RefreshAllLayers()
    {
        this.IsRefreshingTiles = true;

        Stopwatch watch = new Stopwatch();
        const float PerformanceMillisecTarget = 60;
        // Ticks for 60 ms, for example 600,000 when Stopwatch.Frequency is 10,000,000.
        long tickBudget = (long)(Stopwatch.Frequency * PerformanceMillisecTarget / 1000f);

        watch.Restart();
        foreach (Tilemap layer in this.tilemapLayers)
        {
            // Yields between layers, never inside one, so a single large layer can still run past
            // the budget.
            if (watch.ElapsedTicks >= tickBudget)
            {
                yield return null;
                watch.Restart();
            }

            layer.RefreshAllTiles();
        }

        foreach (KeyValuePair<SurfaceID, Tilemap> surfaceLayer in this.surfaceTilemapLayers)
        {
            if (watch.ElapsedTicks >= tickBudget)
            {
                yield return null;
                watch.Restart();
            }

            surfaceLayer.Value.RefreshAllTiles();
        }

        // Callers poll this flag to know when every layer has been refreshed.
        this.IsRefreshingTiles = false;
    }

    /// <summary>
    /// Clear all Tilemap layers and clean up scene GameObjects
    /// </summary>
    public void Clear()
    {
        for (int layer = 0; layer < this.TilemapLayers.Length; layer++)
        {
            if (this.tilemapLayers[layer] != null)
            {
                // Surface tilemaps are children of the container and are destroyed with it below.
                this.tilemapLayers[layer].gameObject.DestroyEditorSafe(false);
                this.tilemapLayers[layer] = null;
            }
        }

        if (this.surfaceTilemapLayerContainer != null)
        {
            this.surfaceTilemapLayerContainer.gameObject.DestroyEditorSafe(false);
            this.surfaceTilemapLayerContainer = null;
        }

        // An empty array rather than null, so TilemapLayers does not rebuild the default layers
        // afterwards.
        this.tilemapLayers = new Tilemap[0];
        this.surfaceTilemapLayers = new Dictionary<SurfaceID, Tilemap>();
    }

    public void AssignBiome(BiomeInfo biome)
    {
        TilemapRenderer allTilesRenderer = this.GetTilemapLayer(LayerID.AllTiles).GetComponent<TilemapRenderer>();

        if (biome.GroundMaterial != null)
        {
            allTilesRenderer.material = biome.GroundMaterial;
            // HackDiagonals shares the ground material so the extra collider-shaping tiles look
            // like normal ground.
            this.GetTilemapLayer(LayerID.HackDiagonals).GetComponent<TilemapRenderer>().material = biome.GroundMaterial;
        }

        foreach (SurfaceID surfaceID in AllSurfaceIDs)
        {
            UnityEngine.Material surfaceMaterial = biome.GetMaterialForSurface(surfaceID);
            if (surfaceMaterial == null)
            {
                continue;
            }

            // Assumes a surface tilemap exists for every SurfaceID the biome gives a material for.
            this.GetSurfaceTilemapLayer(surfaceID).GetComponent<TilemapRenderer>().material = surfaceMaterial;
        }
    }

    /// <summary>
    /// Serializes our dictionary by converting it to a list.
    /// </summary>
    public void OnBeforeSerialize()
    {
        // Flattens the dictionary into a serializable array of pairs; the order of entries carries
        // no meaning.
        this.surfaceTilemapLayersSerialized = new TilemapAtSurface[this.surfaceTilemapLayers.Count];

        int index = 0;
        foreach (KeyValuePair<SurfaceID, Tilemap> surface in this.surfaceTilemapLayers)
        {
            this.surfaceTilemapLayersSerialized[index++] = new TilemapAtSurface
            {
                SurfaceID = surface.Key,
                Tilemap = surface.Value
            };
        }
    }

    /// <summary>
    /// Reset all tilemap variables on component creation.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();

        this.CreateEmptyTilemapsForLayers();
        this.AddGrid();
    }

    protected override void Initialize()
    {
        base.Initialize();

        this.AddGrid();
    }

    /// <summary>
    /// Deserializes our dictionary by converting the serialized list into a dictionary.
    /// </summary>
    public void OnAfterDeserialize()
    {
        // After serialization by Unity... we gotta restore our dictionary from the serialized list.
        this.surfaceTilemapLayers = new Dictionary<SurfaceID, Tilemap>();
        if (this.surfaceTilemapLayersSerialized != null)
        {
            for (int surface = 0; surface < this.surfaceTilemapLayersSerialized.Length; surface++)
            {
                TilemapAtSurface tilemapAtSurface = this.surfaceTilemapLayersSerialized[surface];
                // Add throws on a duplicate SurfaceID in the serialized array.
                this.surfaceTilemapLayers.Add(tilemapAtSurface.SurfaceID, tilemapAtSurface.Tilemap);
            }
        }
    }

    private void CreateEmptyGroundTilemaps()
    {
        string[] allLayerNames = Enum.GetNames(typeof(LayerID));

        Tilemap[] emptyGroundLayers = new Tilemap[allLayerNames.Length];
        for (int layer = 0; layer < emptyGroundLayers.Length; layer++)
        {
            emptyGroundLayers[layer] = this.CreateTilemapLayer(layer, this.gameObject.name + "_" + allLayerNames[layer]);
        }

        this.tilemapLayers = emptyGroundLayers;
    }

    private void CreateEmptySurfaceTilemaps(int startingSortOrder)
    {
        GameObject surfacesGO = new GameObject("Surfaces");
        this.surfaceTilemapLayerContainer = surfacesGO.transform;
        this.surfaceTilemapLayerContainer.SetParent(this.transform, false);

        this.surfaceTilemapLayers = new Dictionary<SurfaceID, Tilemap>();

        for (int index = 0; index < AllSurfaceIDs.Length; index++)
        {
            SurfaceID surface = AllSurfaceIDs[index];
            if (surface == SurfaceID.NONE)
            {
                continue;
            }

            // The sort order uses the enum index, so the slot left by NONE stays as an unused gap.
            Tilemap surfaceTilemap = this.CreateTilemapLayer((startingSortOrder + index), AllSurfaceIDs[index].ToString());

            this.surfaceTilemapLayers.Add(surface, surfaceTilemap);
            surfaceTilemap.transform.SetParent(this.surfaceTilemapLayerContainer);

            if (surface == SurfaceID.MuckShallow || surface == SurfaceID.MuckDeep)
            {
                TilemapRenderer renderer = surfaceTilemap.GetComponent<TilemapRenderer>();

                // Until we support a YSort structure with these tiles, the easiest way to project depth onto the
                // critter is to increment/decrement their sort order based on the surface ID without the YSort mode
                renderer.sortOrder = TilemapRenderer.SortOrder.BottomLeft;
                // Muck surfaces move to their own sorting layer with order 0 for shallow and 1 for
                // deep, so deep muck draws over shallow.
                renderer.sortingOrder = (surface == SurfaceID.MuckShallow ? 0 : 1);
                renderer.sortingLayerID = -465966247;
            }
        }
    }

    private Tilemap CreateTilemapLayer(int layerIndex, string layerName)
    {
        GameObject newLayer = new GameObject(layerName);
        newLayer.transform.SetParent(this.transform, false);
        Tilemap tilemap = newLayer.AddComponent<Tilemap>();
        TilemapRenderer tileMapRenderer = newLayer.AddComponent<TilemapRenderer>();
        // Every layer draws on the same sorting layer, with the enum or surface index as its order
        // within it.
        tileMapRenderer.sortOrder = TilemapRenderer.SortOrder.BottomLeft;
        tileMapRenderer.sortingOrder = layerIndex;
        tileMapRenderer.sortingLayerID = -1243664721;

        return tilemap;
    }

    private void AddSurfaceCollisionToTilemap(Tilemap tilemap, SurfaceID surfaceID)
    {
        // Surfaces are triggers on physics layer 28: they report overlaps but do not block
        // movement.
        this.AddCollisionToTilemap(tilemap, true, 28);

        GameObject layerGameObject = tilemap.gameObject;
        // SurfaceOverride tells whatever enters the trigger which surface it is standing on.
        SurfaceOverride surfaceOverride = layerGameObject.AddComponent<SurfaceOverride>();
        surfaceOverride.SurfaceID = surfaceID;
    }

    private void AddCollisionToTilemap(Tilemap tilemap, bool isTrigger, int collisionLayerID)
    {
        GameObject layerGameObject = tilemap.gameObject;

        layerGameObject.layer = collisionLayerID;

        // Adding a rigidbody is necessary to have a combined collider shape
        Rigidbody2D rigidBody2d = layerGameObject.AddComponent<Rigidbody2D>();
        // Static, so the composite body never moves or reacts to physics.
        rigidBody2d.bodyType = RigidbodyType2D.Static;

        TilemapCollider2D tilemapCollider = layerGameObject.AddComponent<TilemapCollider2D>();
        // Tile shapes are handed to the CompositeCollider2D below rather than acting as separate
        // colliders.
        tilemapCollider.usedByComposite = true;
        tilemapCollider.isTrigger = isTrigger;

        CompositeCollider2D collider = layerGameObject.AddComponent<CompositeCollider2D>();
        collider.geometryType = CompositeCollider2D.GeometryType.Polygons;
        collider.vertexDistance = 0.005f; // Keep this small but not so small it causes collider misconstruction
        collider.isTrigger = isTrigger;
    }

    private void AddGrid()
    {
        Grid grid = this.gameObject.GetOrAddComponent<Grid>();
        grid.cellSize = new Vector3Int(Consts.TileSize.x, Consts.TileSize.y, 0);
        // The Z gap makes each depth level of the tilemap a 16-unit step in height.
        grid.cellGap = new Vector3Int(0, 0, 16); // All tiles are stacked vertically along Z-axis at 16px per level
    }
}
