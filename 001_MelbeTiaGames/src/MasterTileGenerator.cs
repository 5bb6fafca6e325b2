/*
 * Builds the contents of a layered master tilemap from a compiled height markup map, a compiled
 * surface markup map and a biome's tiles. SyncMasterTilemap is the one path through the class. It
 * generates ground tiles, walls with top and bottom trims, ramps, per-surface tiles and hack
 * diagonal tiles as separate TilemapContents collections, and writes each collection to its layer.
 * It then refreshes the tilemap unless DoNotRefreshAfterSync is set. The generators map a markup
 * cell (x, y) of height h to the master position (x, y + h, h), so each height level shifts a tile
 * up one row and is stored in z. The generators share no state beyond their arguments. The ground
 * tiles are generated first because the hack diagonal pass reads them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using System;
using MelbeTiaGames.Tools;

/// <summary>
/// Generates the master tilemap.
/// </summary>
public class MasterTileGenerator
{
    /// <summary>
    /// When true, SyncMasterTilemap ends without calling RefreshAllTiles, so the caller has to
    /// refresh the master tilemap itself once its batch of syncs is done.
    /// </summary>
    public bool DoNotRefreshAfterSync
    {
        get; set;
    }

    /// <summary>
    /// Syncs the master tilemap from the heightmap and the given biome.
    /// This creates all master tiles from the heightmap, and wipes out any existing tiles.
    /// </summary>
    /// <param name="heightmap">Heightmap.</param>
    /// <param name="biome">Biome.</param>
    public void OutputMasterTilesFromMarkupMaps(ref MasterTilemaps masterTilemap, CompiledHeightMarkupMap heightMarkupMap, CompiledSurfaceMarkupMap surfaceMarkupMap, BiomeInfo biome)
    {      
        // Passes the height markup map's own bounds, so the whole markup area is regenerated.
        this.OutputMasterTilesFromMarkupMaps(ref masterTilemap, heightMarkupMap, surfaceMarkupMap, heightMarkupMap.Bounds, biome);
    }

    /// <summary>
    /// Syncs the master tilemap, but only in the given bounds. 
    /// </summary>
    /// <param name="masterTilemap">Master tilemap.</param>
    /// <param name="heightMarkupMap">Height map.</param>
    /// <param name="bounds">Bounds.</param>
    /// <param name="biome">Biome.</param>
    public void OutputMasterTilesFromMarkupMaps(ref MasterTilemaps masterTilemap, CompiledHeightMarkupMap heightMarkupMap, CompiledSurfaceMarkupMap surfaceMarkupMap, BoundsInt bounds, BiomeInfo biome)
    {
        // Delegates directly to SyncMasterTilemap; the bounds limit only the ground tile pass, not
        // the wall, ramp or surface passes.
        this.SyncMasterTilemap(ref masterTilemap, heightMarkupMap, surfaceMarkupMap, bounds, biome);
    }

    /// <summary>
    /// Clears the master tiles within a certain height block. This is used to clear all tiles 
    /// that would have been created from that height block.
    /// </summary>
    /// <param name="masterTilemap">Master tilemap.</param>
    /// <param name="heightmap">Heightmap.</param>
    /// <param name="bounds">Bounds.</param>
    public void ClearMasterTilesForHeightBlock(ref MasterTilemaps masterTilemap, Tilemap heightmap, BoundsInt bounds)
    {
        // Only the AllTiles layer is cleared here; the trim, surface and hack diagonal layers keep
        // their tiles.
        var layer = masterTilemap.GetTilemapLayer(MasterTilemaps.LayerID.AllTiles);

        foreach (var position in bounds.allPositionsWithin)
        {
            // GetClosestDepth returns the height of the column at this cell, and every level from
            // that height down to 0 is cleared.
            int height = heightmap.GetClosestDepth(position.GetXY());

            for (int h = height; h >= 0; h--)
            {
                // Applies the same projection the generators use: level h of cell (x, y) sits at
                // (x, y + h, h). For example, h = 2 at (4, 1) clears (4, 3, 2).
                var mastertilePos = position + (Vector3Int.up + Vector3Int.forward) * h;
                layer.SetTile(mastertilePos, null);

                // Reads the height of the neighbouring cell one row lower. When this column rises
                // above it, the exposed side sits one row below each cleared level, so that tile
                // is cleared as well.
                int nextHeight = heightmap.GetClosestDepth(position.GetXY() + Vector2Int.down);
                if (h > nextHeight)
                {
                    var p = mastertilePos + Vector3Int.down;
                    layer.SetTile(p, null);
                }
            }
        }
    }

    /// <summary>
    /// Produces one ground tile for each non-ramp cell within the bounds clipped to the markup map.
    /// Ramps are left to GenerateRampsForHeightmap.
    /// </summary>
    private static TilemapContents GenerateGroundTiles(BoundsInt bounds, BiomeInfo biome, CompiledHeightMarkupMap heightMarkupMap)
    {
        BoundsInt heightBounds = bounds;
        heightBounds.ClampToBounds(heightMarkupMap.Bounds);

        var tilemapContents = new TilemapContents();
        // Rows run from the top row down, so lower rows are processed last. Their tiles project
        // upward onto rows that earlier cells may already have filled.
        for (int y = heightBounds.yMax - 1; y >= heightBounds.yMin; --y)
        {
            for (int x = heightBounds.xMin; x < heightBounds.xMax; ++x)
            {
                var position = new Vector3Int(x, y, 0);

                CompiledHeightMarkupTile heightmapTile = heightMarkupMap.GetTileDataAtCell(position.GetXY());
                if (heightmapTile.IsEmpty == false)
                {
                    var tileHeight = heightmapTile.Height;
                    position.z = tileHeight;

                    // Starting at the ground, go down until the bottom is reached
                    if (heightmapTile.IsRamp == false)
                    {
                        // Example: cell (3, 4) at height 2 becomes master position (3, 6, 2).
                        var masterTilePosition = new Vector3Int(x, y + tileHeight, tileHeight);

                        // Only Ground Diagonals sink further down below the height markups z
                        if (!heightmapTile.IsDiagonal)
                        {
                            // Clears every lower level at the same master x and y, down to the
                            // markup map's zMin. Cell (3, 5) at height 1 also projects to (3, 6),
                            // at z = 1, so the nearer cell (3, 4) replaces it and no tile stays
                            // hidden behind it.
                            for (int i = tileHeight; i >= heightMarkupMap.Bounds.zMin; --i)
                            {
                                tilemapContents.Remove(new Vector3Int(masterTilePosition.x, masterTilePosition.y, i));
                            }
                        }

                        var tile = biome.GetTileForHeight(heightmapTile.BiomeTileID, tileHeight);
                        tilemapContents.Add(masterTilePosition, tile);

                        // Fix the master tile offset when diagonal is next to a higher block
                        if (heightmapTile.IsDiagonal)
                        {
                            // The cell one row lower is read without a bounds check; only the cell
                            // one row higher is checked.
                            var nextMarkupDownHeight = heightMarkupMap.GetTileDataAtCell((position + Vector3Int.down).GetXY()).Height;
                            if (heightMarkupMap.IsCoordinateInBounds((position + Vector3Int.up).GetXY()))
                            {
                                // When the cell behind the diagonal is taller than the cell in
                                // front, a plain ground tile is placed at the front cell's height
                                // in this column. This fills the gap under the sloped tile.
                                if (heightMarkupMap.GetTileDataAtCell((position + Vector3Int.up).GetXY()).Height > nextMarkupDownHeight)
                                {
                                    var bottomDiagonalMasterTilePosition = new Vector3Int(x, y + nextMarkupDownHeight, nextMarkupDownHeight);
                                    var bDiagonalTile = biome.GetTileForHeight(BiomeTileID.Ground, nextMarkupDownHeight);
                                    // Any tile already stored at that position is removed first,
                                    // so the ground tile replaces it.
                                    if(tilemapContents.ContainsKey(bottomDiagonalMasterTilePosition))
                                    {
                                        tilemapContents.Remove(bottomDiagonalMasterTilePosition);
                                    }
                                    tilemapContents.Add(bottomDiagonalMasterTilePosition, bDiagonalTile);
                                }
                            }
                        }
                    }
                }
            }
        }

        return tilemapContents;
    }

    /// <summary>
    /// Builds wall tiles and trims for each non-ramp cell that differs in height from the cell one
    /// row lower. Callers pass the full markup bounds, so walls are rebuilt everywhere on each
    /// sync.
    /// </summary>
    private static WallmapTileContents GenerateWallsForHeightmap(BoundsInt bounds, BiomeInfo biome, CompiledHeightMarkupMap heightMarkupMap)
    {
        BoundsInt heightBounds = bounds;
        heightBounds.ClampToBounds(heightMarkupMap.Bounds);

        var contents = new WallmapTileContents();
        for (int y = heightBounds.yMax - 1; y >= heightBounds.yMin; --y)
        {
            for (int x = heightBounds.xMin; x < heightBounds.xMax; ++x)
            {
                var position = new Vector3Int(x, y, 0);

                CompiledHeightMarkupTile heightmapTile = heightMarkupMap.GetTileDataAtCell(position.GetXY());
                if (heightmapTile.IsEmpty == false && !heightmapTile.IsRamp)
                {
                    var tileHeight = heightmapTile.Height;
                    position.z = tileHeight;

                    var belowTilePosition = position + Vector3Int.down;

                    var belowDepth = 0;

                    // Contains also checks z, which here is the current tile's height. If that
                    // check or the x/y check fails, the wall drops to the markup map's zMin.
                    if (heightMarkupMap.Bounds.Contains(belowTilePosition))
                    {
                        belowDepth = heightMarkupMap.GetTileDataAtCell(belowTilePosition.GetXY()).Height;
                    }
                    else
                    {
                        // The tilemap bounds are smaller than the wall depth we output
                        belowDepth = heightMarkupMap.Bounds.zMin;
                    }

                    // Equal heights need no wall. If the lower neighbour is taller, Size is
                    // negative and BuildWallAtPosition adds nothing.
                    if (belowDepth != tileHeight)
                    {
                        // The wall starts at the lower cell's height plus one. Example: tileHeight
                        // 3 and belowDepth 1 give start (x, y + 1, 2), Size 2 and StartingHeight
                        // 2.
                        var startingWallPosition = position + (Vector3Int.up * belowDepth);
                        startingWallPosition.z = belowDepth + 1;

                        var config = new WallConfig();
                        config.Size = tileHeight - belowDepth;
                        config.StartingHeight = belowDepth + 1;
                        config.IsDiagonal = heightmapTile.IsDiagonal;
                        var wallsForTile = BuildWallAtPosition(biome, startingWallPosition, config);
                        contents.AddWalls(wallsForTile);

                        // Remove the wall tile just past the end of non-diagonal walls
                        if (config.IsDiagonal == false)
                        {
                            // For the example above, this removes the entry at (x, y + 3, 2) from
                            // the accumulated walls. That position is one row past the last wall
                            // row, at the starting z.
                            contents.Walls.Remove(startingWallPosition + (Vector3Int.up * config.Size));
                        }
                    }
                }
            }
        }

        return contents;
    }

    /// <summary>
    /// Holds three collections that SyncMasterTilemap routes to the AllTiles, TopTrim and
    /// BottomTrim layers.
    /// </summary>
    private class WallmapTileContents
    {
        public TilemapContents Walls
        {
            get; set;
        }

        public TilemapContents TopTrim
        {
            get; set;
        }

        public TilemapContents BottomTrim
        {
            get; set;
        }

        public WallmapTileContents()
        {
            Walls = new TilemapContents();
            TopTrim = new TilemapContents();
            BottomTrim = new TilemapContents();
        }

        /// <summary>
        /// Merges another wall's tiles into this set, category by category.
        /// </summary>
        public void AddWalls(WallmapTileContents walls)
        {
            Walls.AddRange(walls.Walls);
            TopTrim.AddRange(walls.TopTrim);
            BottomTrim.AddRange(walls.BottomTrim);
        }
    }

    /// <summary>
    /// Describes one wall column: the height level of its first tile, how many tiles it spans, and
    /// whether it uses the diagonal tile set.
    /// </summary>
    private struct WallConfig
    {
        public bool IsDiagonal
        {
            get; set;
        }

        public int StartingHeight
        {
            get; set;
        }

        public int Size
        {
            get; set;
        }
    }

    /// <summary>
    /// Stacks Size wall tiles from the given position. Each step moves one row up and one level up
    /// in z, and picks the tile for height StartingHeight + h.
    /// </summary>
    private static WallmapTileContents BuildWallAtPosition(BiomeInfo biome, Vector3Int position, WallConfig config)
    {
        var results = new WallmapTileContents();

        // Starting at the top of the wall, cycle down each
        for (int h = 0; h < config.Size; ++h)
        {
            var tileIndex = config.StartingHeight + h;

            BiomeTileID tileID = BiomeTileID.Wall;
            // Only diagonal walls get a distinct tile at h == 0; non-diagonal walls use the plain
            // Wall tile at every step.
            if (h == 0) // Top of the wall
            {
                tileID = config.IsDiagonal ? (BiomeTileID.WallDiagonalTop) : (BiomeTileID.Wall);
            }
            else // Middle of the wall
            {
                tileID = config.IsDiagonal ? (BiomeTileID.WallDiagonal) : (BiomeTileID.Wall);
            }

            var tile = biome.GetTileForHeight(tileID, tileIndex);
            var masterTilemapPosition = position + (Vector3Int.up + Vector3Int.forward) * h;
            results.Walls.Add(masterTilemapPosition, tile);

            // Build the bottom trim
            if (h == 0 && config.IsDiagonal == false)
            {
                var trimTile = biome.GetTileForHeight(BiomeTileID.TrimBottom, tileIndex - 1);
                results.BottomTrim.Add(masterTilemapPosition, trimTile);
            }

            // Build the top trim
            if (h + 1 == config.Size && config.IsDiagonal == false)
            {
                var trimTile = biome.GetTileForHeight(BiomeTileID.TrimTop, tileIndex);
                results.TopTrim.Add(masterTilemapPosition, trimTile);
            }
        }

        return results;
    }

    /// <summary>
    /// Emits tiles only for ramp cells, using the same (x, y + h, h) projection as ground tiles.
    /// Callers pass the full markup bounds.
    /// </summary>
    private static TilemapContents GenerateRampsForHeightmap(BoundsInt bounds, BiomeInfo biome, CompiledHeightMarkupMap heightMarkupMap)
    {
        BoundsInt heightBounds = bounds;
        heightBounds.ClampToBounds(heightMarkupMap.Bounds);

        var tilemapContents = new TilemapContents();
        for (int y = heightBounds.yMax - 1; y >= heightBounds.yMin; --y)
        {
            for (int x = heightBounds.xMin; x < heightBounds.xMax; ++x)
            {
                var coordinate = new Vector2Int(x, y);

                CompiledHeightMarkupTile heightmapTile = heightMarkupMap.GetTileDataAtCell(coordinate);
                if (heightmapTile.IsEmpty == false)
                {
                    var tileHeight = heightmapTile.Height;

                    if (heightmapTile.IsRamp)
                    {
                        var masterTilePosition = new Vector3Int(x, y + tileHeight, tileHeight);
                        var tile = biome.GetTileForHeight(heightmapTile.BiomeTileID, tileHeight);

                        // Clip the current ramp if neded
                        if (heightmapTile.BiomeTileID == BiomeTileID.RampNorth)
                        {
                            var groundMarkup = heightMarkupMap.GetTileDataAtCell(coordinate + Vector2Int.down);
                            if(!groundMarkup.IsEmpty)
                            {
                                if(groundMarkup.IsRamp)
                                {
                                    masterTilePosition.z -= 1;
                                    tile = biome.GetTileForHeight(BiomeTileID.Ground, tileHeight - 1);
                                }
                            }
                        }

                        // Skips cells where the biome returns no tile for the ramp ID and height.
                        if (tile != null)
                        {
                            tilemapContents.Add(masterTilePosition, tile);
                            if(heightmapTile.BiomeTileID == BiomeTileID.RampSouth)
                            {
                                // South ramps are also drawn one row lower in master y at the same
                                // z, using the same tile.
                                tilemapContents.Add(masterTilePosition + Vector3Int.down, tile);
                            }
                        }
                    }
                }
            }
        }

        return tilemapContents;
    }

    /// <summary>
    /// Syncs the contents of the master tilemap to the heightmap. This will set new Master tiles to
    /// match the height-level tiles, which will also "stack" tiles
    /// </summary>
    /// <param name="masterTilemap">Master tilemap.</param>
    /// <param name="heightmap">Heightmap.</param>
    /// <param name="biome">Biome.</param>
    private void SyncMasterTilemap(ref MasterTilemaps masterTilemap, CompiledHeightMarkupMap heightmap, CompiledSurfaceMarkupMap surfaceMarkupMap, BoundsInt bounds, BiomeInfo biome)
    {
        // Ground, walls and ramps all write to this same layer. Their order decides which contents
        // are applied last where positions coincide.
        var layer = masterTilemap.GetTilemapLayer(MasterTilemaps.LayerID.AllTiles);

        // Generate all master Ground Tiles (from the bounds in, since bounds could be smaller than the heightmap)
        TilemapContents groundTiles = GenerateGroundTiles(bounds, biome, heightmap);

        // Write the contents of the masterTilemap
        layer.OverwriteTiles(groundTiles, true);

        // Update all walls (from the heightmap bounds out, since wall tiles may cause height to change)
        WallmapTileContents wallContents = GenerateWallsForHeightmap(heightmap.Bounds, biome, heightmap);
        // Walls are generated over the whole markup map, whatever the bounds passed in.
        layer.OverwriteTiles(wallContents.Walls, true);
        masterTilemap.GetTilemapLayer(MasterTilemaps.LayerID.TopTrim).OverwriteTiles(wallContents.TopTrim, true);
        masterTilemap.GetTilemapLayer(MasterTilemaps.LayerID.BottomTrim).OverwriteTiles(wallContents.BottomTrim, true);

        // Update all ramps
        TilemapContents rampTiles = GenerateRampsForHeightmap(heightmap.Bounds, biome, heightmap);
        layer.OverwriteTiles(rampTiles, true);

        // Generate all surfaces
        var surfaceGroupTileContents = GenerateAllSurfaces(bounds, biome, heightmap, surfaceMarkupMap);
        foreach (var surfaceGroupTileContent in surfaceGroupTileContents)
        {
            // Each surface ID has its own tilemap layer, and only surfaces found in the markup are
            // written.
            var targetTilemap = masterTilemap.GetSurfaceTilemapLayer(surfaceGroupTileContent.Key);
            targetTilemap.OverwriteTiles(surfaceGroupTileContent.Value, true);
        }

        // Generate the hack diagonal tiles that fix up the edges caused by Rectangle tilemaps
        var hackDiagonals = GenerateHackDiagonals(bounds, biome, groundTiles);
        // Takes the ground tiles generated above, so it must run after GenerateGroundTiles.
        masterTilemap.GetTilemapLayer(MasterTilemaps.LayerID.HackDiagonals).OverwriteTiles(hackDiagonals, true);

        // Refresh runs once, after every layer is written.
        if (!this.DoNotRefreshAfterSync)
        {
            masterTilemap.RefreshAllTiles();
        }
    }

    /// <summary>
    /// Generates the "Hack Diagonal" tiles that cover up for errors in diagonals
    /// </summary>
    /// <returns>The hack diagonals.</returns>
    private TilemapContents GenerateHackDiagonals(BoundsInt bounds, BiomeInfo biome, TilemapContents groundTiles)
    {
        // Looks up each ground tile in the biome's ground diagonal list by reference.
        // HackDiagonalsTR and HackDiagonalsTL are indexed in step with that list.
        var tilemapContents = new TilemapContents();
        foreach (var groundTile in groundTiles)
        {
            var position = groundTile.Key;
            var tile = groundTile.Value;
            var matchingTiles = biome.GroundDiagonalTiles;
            for (int i = 0; i < matchingTiles.Length; ++i)
            {
                if (tile == matchingTiles[i])
                {
                    // A diagonal with ground to its left and below gets the TR variant.
                    if (groundTiles.HasTileAtPosition(position + Vector3Int.left) &&
                    groundTiles.HasTileAtPosition(position + Vector3Int.down))
                    {
                        if (!tilemapContents.ContainsKey(position))
                        {
                            tilemapContents.Add(position, biome.HackDiagonalsTR[i]);
                        }
                    }

                    // With ground to the right and below it gets the TL variant, unless a TR tile
                    // already took the position. Both break statements stop after the first
                    // matching diagonal index.
                    if (groundTiles.HasTileAtPosition(position + Vector3Int.right) && groundTiles.HasTileAtPosition(position + Vector3Int.down))
                    {
                        if (!tilemapContents.ContainsKey(position))
                        {
                            tilemapContents.Add(position, biome.HackDiagonalsTL[i]);
                        }

                        break;
                    }

                    break;
                }
            }
        }

        return tilemapContents;
    }

    /// <summary>
    /// Iterates the surface markup map over its own bounds and builds one TilemapContents for each
    /// surface ID it finds. Each surface tile is lifted to the ground height under it.
    /// </summary>
    private Dictionary<SurfaceID, TilemapContents> GenerateAllSurfaces(BoundsInt bounds, BiomeInfo biome, CompiledHeightMarkupMap heightMarkupMap, CompiledSurfaceMarkupMap surfaceMarkupMap)
    {
        var output = new Dictionary<SurfaceID, TilemapContents>();

        // We'll iterate over the surfaceMarkup map a tile at a time, and then
        // then "hop over" to the correct height markup tile to get the 3rd dimension.
        for (int y = surfaceMarkupMap.Bounds.yMax - 1; y >= surfaceMarkupMap.Bounds.yMin; --y)
        {
            for (int x = surfaceMarkupMap.Bounds.xMin; x < surfaceMarkupMap.Bounds.xMax; ++x)
            {
                var surfaceMarkupMapPosition = new Vector2Int(x, y);
                CompiledSurfaceMarkupMapTile surfaceMarkupTile = surfaceMarkupMap.GetTileDataAtCell(surfaceMarkupMapPosition);
                if (surfaceMarkupTile.IsEmpty == false)
                {
                    var surfaceIDs = surfaceMarkupTile.GetAllSetSurfaces();

                    foreach (var surfaceID in surfaceIDs)
                    {
                        // Figure out the GroundHeight at the given Surface Height that we're at
                        var heightMarkupMapPosition = surfaceMarkupMap.Origin - heightMarkupMap.Origin + surfaceMarkupMapPosition;
                        int groundHeightAtThisSurface = 0;
                        // If there is no height cell there, or it is empty, the ground height
                        // stays 0.
                        if (heightMarkupMap.IsCoordinateInBounds(heightMarkupMapPosition))
                        {
                            CompiledHeightMarkupTile heightMarkupTile = heightMarkupMap.GetTileDataAtCell(heightMarkupMapPosition);
                            if (heightMarkupTile.IsEmpty)
                            {
                                var debugMessage = "Could not get a master tile for the surfaceID [" + surfaceID + "] specified by the tile at (" + surfaceMarkupMapPosition + ") when building" + " surfaces. No ground height could be found, so we didn't know what height to use when picking the surface. To fix, place a ground tile below this surface tile. Using 0 for now.";
                                groundHeightAtThisSurface = 0;
                            }
                            else
                            {
                                groundHeightAtThisSurface = heightMarkupTile.Height;
                            }
                        }

                        // Applies the same (x, y + h, h) projection as ground tiles, using the
                        // converted coordinate.
                        Vector3Int masterTilemapPosition = new Vector3Int(surfaceMarkupMap.Origin.x - heightMarkupMap.Origin.x + surfaceMarkupMapPosition.x, surfaceMarkupMap.Origin.y - heightMarkupMap.Origin.y + surfaceMarkupMapPosition.y + groundHeightAtThisSurface, groundHeightAtThisSurface);

                        try
                        {
                            TilemapContents tilemapContents = null;
                            // Creates each surface's collection the first time that ID appears.
                            if (output.ContainsKey(surfaceID))
                            {
                                tilemapContents = output[surfaceID];
                            }
                            else
                            {
                                tilemapContents = new TilemapContents();
                                output.Add(surfaceID, tilemapContents);
                            }

                            tilemapContents.Add(masterTilemapPosition, biome.GetTileForSurface(surfaceID, surfaceMarkupTile.IsSurfaceDiagonal(surfaceID), groundHeightAtThisSurface));
                        }
                        catch (IndexOutOfRangeException e)
                        {
                            var debugMessage = "Could not get a master tile for the surfaceID [" + surfaceID + "] specified by the tile at (" + surfaceMarkupMapPosition + ") when building" + " surfaces. The Biome likely has no tiles for the specified surface.\nException: " + e.Message;
                        }
                        catch (System.ArgumentException e)
                        {
                            var debugMessage = "Could not get a master tile for the surfaceID [" + surfaceID + "] specified by the tile at (" + surfaceMarkupMapPosition + ") when building" + " surfaces. The Biome may not support the specified SurfaceID, or this is an old or invalid Surface tile.\nException: " + e.Message;
                        }
                    }
                }
            }
        }

        return output;
    }
}
