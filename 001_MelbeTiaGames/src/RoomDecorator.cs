using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Generates decorative features within a room and adds them to the room container
/// </summary>
public class RoomDecorator : RBMonoBehaviour
{
    private const int DefaultMaxDecorations = 40;

    [SerializeField] private int subTileSamplesPerSide = 2;
    [SerializeField] [Range(0.0f, 1.0f)] private float density;

    private int maxDecorations = -1;

    private struct DecorationPosition
    {
        public Vector2Int TileCoordinate { get; set; }
        public Vector2Int SubTile { get; set; }
    }

    public int MaxDecorations
    {
        get
        {
            if (this.maxDecorations < 0)
            {
                return DefaultMaxDecorations;
            }

            return this.maxDecorations;
        }
        set
        {
            this.maxDecorations = value;
        }
    }

    public float Density
    {
        get
        {
            return this.density;
        }
        set
        {
            this.density = value;
        }
    }

    private float Threshold
    {
        get
        {
            // Zero density gives a threshold of 1, and Random.value is never above 1, so no
            // decorations are placed.
            if (Mathf.Approximately(this.density, 0))
            {
                return 1f;
            }

            float maxThreshold = 0.998f;
            float minThreshold = 0.975f;
            // Density 1 gives the 0.975 threshold (2.5% per sample); density 0.5 gives about
            // 0.9865 (1.35%).
            float t = Mathf.Clamp01(1f - density);
            return Mathf.Lerp(minThreshold, maxThreshold, t);
        }
    }

    public bool IsDecorationComplete { get; private set; }

    /// <summary>
    /// Creates a container object with only a <see cref="RoomDecorator"/>
    /// component that generates decorations. The caller of this method is
    /// responsible for attaching the returned object to a Room game object to
    /// ensure that the tile manipulation is cleaned up when the room is no
    /// longer needed.
    /// </summary>
    /// <param name="seed">Optional: Used to generate similar decorations with same seed.</param>
    /// <param name="maxDecorations">Optional: Max decorations to place-- less than 0 uses default max.</param>
    public static RoomDecorator CreateAndPopulateDecorationContainer(Vector3 decoratorPosition, int seed,
        MasterTilemaps tiles, BiomeInfo biome, int maxDecorations = -1)
    {
        GameObject container = new GameObject("RoomDecorator") { transform = { position = decoratorPosition } };

        RoomDecorator decorate = container.AddComponent<RoomDecorator>();
        decorate.MaxDecorations = maxDecorations;
        decorate.Density = biome.DecorationDensity;
        decorate.IsDecorationComplete = false;
        // Runs over several frames; IsDecorationComplete turns true only when the coroutine
        // finishes.
        decorate.StartCoroutine(decorate.DecorateMasterTiles(seed, tiles, biome.BiomeDecorations));

        return decorate;
    }

    private IEnumerator DecorateMasterTiles(int seed, MasterTilemaps masterTilemaps, BiomeDecorations biomeDecorations)
    {
        // Seeds Unity's shared Random, so the same seed and tiles give the same positions and
        // picks, unless other code draws from Random between frames.
        Random.InitState(seed);
        Tilemap groundLayer = masterTilemaps.GetTilemapLayer(MasterTilemaps.LayerID.AllTiles);

        // Clear all previous decorations on this container
        this.transform.DestroyChildrenImmediate();

        // With 2 samples per side each subtile is 0.5 of a tile, and its center sits 0.25 in from
        // the corner.
        Vector2 subTileSize = Vector2.one * (1f / this.subTileSamplesPerSide);

        // Get positions first to avoid doing this process within connections twice (needlessly adding more to total).
        List<DecorationPosition> allDecorationPositions = this.GetRandomPositions(groundLayer);

        Stopwatch watch = new Stopwatch();
        const float PerformanceMillisecTarget = 60;
        long tickBudget = (long)(Stopwatch.Frequency * PerformanceMillisecTarget / 1000f);

        watch.Restart();

        foreach (DecorationPosition i in allDecorationPositions)
        {
            if (watch.ElapsedTicks >= tickBudget)
            {
                yield return null;
                watch.Restart();
            }

            TileBase sourceTile = masterTilemaps.GetFrontmostTileAtCoordinate(i.TileCoordinate);
            if (sourceTile == null)
            {
                // Could happen if an incoming connection tries to check this spot partially through a different calculation
                continue;
            }

            DecorationWeights decorationsForTile =
                biomeDecorations.GetDecorationWeightsForTile(sourceTile);

            if (decorationsForTile == null)
            {
                continue;
            }

            Vector2 subTileOffset = Vector2.Scale((Vector2)i.SubTile, subTileSize);

            // Get center position of a particular subtile
            Vector2 subTileCenterOffset = subTileSize * 0.5f;

            Vector2 decorationTilemapPosition = (Vector2)i.TileCoordinate + subTileCenterOffset + subTileOffset;

            // Snap the decoration to the subtile center before randomization
            Vector3 decorationWorldPosition =
                this.FractionalCellToWorld(groundLayer, decorationTilemapPosition);

            // Each decoration's pick is drawn from the seeded stream, so picks vary between
            // decorations yet repeat for the same seed.
            GameObject decorationPrefab = decorationsForTile.GetDecorationForSeed((int)(Random.value * 10000.0f));
            GameObject decoration =
                GameObject.Instantiate(decorationPrefab, decorationWorldPosition, Quaternion.identity);
            decoration.transform.SetParent(this.transform, true);
        }

        this.SpawnTrees(seed, biomeDecorations.LargeDoodadSpawnChance, groundLayer, biomeDecorations.TilesForLargeDoodads,
            biomeDecorations.LargeDoodads);

        this.IsDecorationComplete = true;
    }

    private List<DecorationPosition> GetRandomPositions(Tilemap groundLayer)
    {
        List<DecorationPosition> decorationPositions = new List<DecorationPosition>();

        for (int x = groundLayer.cellBounds.xMin; x <= groundLayer.cellBounds.xMax; x++)
        {
            for (int y = groundLayer.cellBounds.yMin; y <= groundLayer.cellBounds.yMax; y++)
            {
                Vector2Int tileCoordinateAnyHeight = new Vector2Int(x, y);

                // Disect each tile into multiple integer coordinate combinations, and spawn on roughly 2% of them per tile,
                // which corresponds to ca. one spawn per two actual tiles.
                // Example, sample size 4 will create 4 * 4 = 16 samples per tile, so 1 in 8 will result in a spawn.
                // when sample size = 2     -> 4 (subsamples) * 0.02 (2% chance) = 0.08 (8% chance a spawnpoint will be created per tile)
                // when sample size = 4     -> 16 (subsamples) * 0.02 (2% chance) = 0.32 (~33% chance a spawnpoint will be created per tile)
                for (int subTileX = 0; subTileX < this.subTileSamplesPerSide; subTileX++)
                {
                    for (int subTileY = 0; subTileY < this.subTileSamplesPerSide; subTileY++)
                    {
                        if (Random.value > this.Threshold)
                        {
                            decorationPositions.Add(new DecorationPosition
                            {
                                TileCoordinate = tileCoordinateAnyHeight,
                                SubTile = new Vector2Int(subTileX, subTileY)
                            });

                            // The check runs after adding, so up to MaxDecorations + 1 positions
                            // come back; the scan also favors low x columns.
                            if (decorationPositions.Count > this.MaxDecorations)
                            {
                                return decorationPositions;
                            }
                        }
                    }
                }
            }
        }

        return decorationPositions;
    }

    private void SpawnTrees(int seed, int spawnChance, Tilemap allTiles, List<TileBase> tilesForTrees, DecorationWeights largeDoodads)
    {
        if (largeDoodads == null)
        {
            return;
        }
        for (int x = allTiles.cellBounds.xMin; x <= allTiles.cellBounds.xMax; x++)
        {
            for (int y = allTiles.cellBounds.yMin; y <= allTiles.cellBounds.yMax; y++)
            {
                // only spawn trees every 4 cells along x
                // and every odd/even y to avoid cells in a straight line
                int yOffset = (y % 2 == 0) ? 0 : 2;
                // Candidates fall on x % 4 == 0 for even y and x % 4 == 2 for odd y. C# % is
                // negative for negative x, so negative columns can never match.
                if (x % 4 == yOffset)
                {
                    Vector3Int newSpawnCoordinates = new Vector3Int(x, y, 0);
                    newSpawnCoordinates.z = allTiles.GetClosestDepth(newSpawnCoordinates.GetXY());
                    // Only ground whose closest depth is exactly 1 can hold a tree.
                    if (newSpawnCoordinates.z == 1)
                    {
                        TileBase groundTile = allTiles.GetTile(newSpawnCoordinates);
                        if (groundTile != null || tilesForTrees.Contains(groundTile))
                        {
                            // check the ground around the base of the tree
                            bool invalidGroundTiles = false;
                            for (int i = -1; i <= 1; ++i)
                            {
                                // Checks a footprint 3 cells wide, from one cell below the base to
                                // three cells above it.
                                for (int j = -1; j <= 3; ++j)
                                {
                                    // get the tile at this position
                                    // this can be negative to account for sloping canyon walls
                                    Vector3Int testPosition = newSpawnCoordinates + new Vector3Int(i, j, 0);
                                    TileBase tile = allTiles.GetTile(testPosition);

                                    // get the tile _below_ the one above
                                    TileBase tileBelow =
                                        allTiles.GetTile(testPosition + new Vector3Int(0, 0, -1));

                                    // if we find tiles above then we can't spawn
                                    if ((tile != null || tileBelow != null) &&
                                            !tilesForTrees.Contains(tile) &&
                                            allTiles.IsCellInBounds(testPosition.GetXY()))
                                    {
                                        invalidGroundTiles = true;
                                        break;
                                    }
                                }

                                if (invalidGroundTiles)
                                {
                                    break;
                                }
                            }

                            // Returns after the first bad cell; spawnChance is then rolled once
                            // for each cell that passed.
                            if (!invalidGroundTiles && RandomUtilities.RandomChance(spawnChance))
                            {
                                // Uses the same seed for every tree, so all trees in a room are
                                // the same doodad.
                                GameObject doodadToSpawn = largeDoodads.GetDecorationForSeed(seed);
                                Vector3 worldOffset = allTiles.CellToWorld(newSpawnCoordinates);
                                // Moves the tree from the cell corner by 8 and 4 units before it
                                // is placed at the layer-1 height.
                                worldOffset += new Vector3Int(8, 4, 0);
                                worldOffset.z = -WorldPhysics.GetHeightForLayer(1f);
                                GameObject treeInstance = doodadToSpawn.InstantiateAsPrefabEditorSafe(worldOffset, Quaternion.identity, false);
                                treeInstance.transform.SetParent(this.transform, true);
                            }
                        }
                    }
                }
            }
        }
    }

    // https://github.com/Unity-Technologies/2d-extras/blob/master/Assets/Isometric/Scripts/IsometricRuleTileEditor.cs
    private Vector3 FractionalCellToWorld(Tilemap tilemap, Vector2 tilemapPosition)
    {
        Vector3Int cellPos = Vector3Int.FloorToInt(tilemapPosition);
        Vector3 cellWorldPos = this.GetTileWorldPositionWorkaround(tilemap, cellPos);
        // The fractional part within the cell, scaled by cell size; for example 0.75 with 16-unit
        // cells is 12 units.
        Vector3 posToCell = Vector3.Scale((Vector3)tilemapPosition - cellPos, tilemap.cellSize);
        return cellWorldPos + posToCell;
    }

    /// <summary>
    /// Workaround for Unity's GetWorldPosition not working with TilemapAnimation. Applies offset by multiplying cell size.
    ///
    /// Only necessary for TilemapAnimation, as CellToWorld() works with all other TilemapTiles as of Unity 2021.2.2f1.
    /// This extension is less performant than CellToWorld().
    /// </summary>
    private Vector3 GetTileWorldPositionWorkaround(Tilemap tilemap, Vector3Int cell)
    {
        Vector3Int localCellspace = Vector3Int.Scale(cell, Consts.TileSize.ToVector3Int());
        // Ignores the Grid's cell gap and the tilemap's rotation and scale; only the translation
        // is applied.
        Vector3 offset = tilemap.transform.position + localCellspace;

        // Workaround: Do not even need the GridComponent to calculate the world position on Tilemap.
        // Can be reverted back to CellToWorld once known/confirmed this issue has been resolved.
        return offset;
    }

    private void RefreshSorting()
    {
        SortSpriteByY sorting = this.transform.GetComponentInChildren<SortSpriteByY>();
        if (sorting != null)
        {
            sorting.RefreshAllSprites();
        }
    }
}
