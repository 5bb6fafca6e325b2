using System;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Extensions for the Unity Tilemap class
/// </summary>
public static class TilemapExtensions
{
    /// <summary>
    /// Gets all non-empty tiles. I.e. those with non-null Tile DB entries.
    /// </summary>
    /// <returns>The Tilemap's non-empty tiles.</returns>
    /// <param name="tilemap">Tilemap.</param>
    public static TilemapContents
        GetAllNonEmptyTiles(this Tilemap tilemap)
    {
        // Throws before any tile is read, so a missing tilemap shows up here rather than as a
        // failure deeper inside the cellBounds access.
        if (tilemap == null)
        {
            throw new NullReferenceException(string.Format(
                "Can't GetNonEmptyTiles for null Tilemap"));
        }

        var nonNullTiles = new TilemapContents();
        var bounds = tilemap.cellBounds;
        // cellBounds can be larger than the painted area, so every cell in it is visited and the
        // empty ones are filtered out by the null check.
        foreach (var unityPos in bounds.allPositionsWithin)
        {
            var tile = tilemap.GetTile(unityPos);
            if (tile != null)
            {
                nonNullTiles.Add(unityPos, tile);
            }
        }

        return nonNullTiles;
    }

    /// <summary>
    /// Gets all tiles in the Tilemap, including empty ones.
    /// </summary>
    /// <returns>The all tiles in the Tilemap.</returns>
    /// <param name="tilemap">Tilemap.</param>
    public static TileBase[] GetAllTiles(this Tilemap tilemap)
    {
        // The array holds size.x * size.y * size.z entries, filled with y outermost and depth
        // innermost; for a size of 3x2x1 index 4 is (x=1, y=1).
        TileBase[] tileArray = new TileBase[tilemap.size.x * tilemap.size.y * tilemap.size.z];
        int index = 0;
        for (int y = 0; y < tilemap.size.y; ++y)
        {
            for (int x = 0; x < tilemap.size.x; ++x)
            {
                for (int depth = 0; depth < tilemap.size.z; ++depth)
                {
                    // Positions are offset by the tilemap origin, so every cell of the map is read.
                    Vector3Int position = new Vector3Int(
                        tilemap.origin.x + x,
                        tilemap.origin.y + y,
                        tilemap.origin.z + depth);

                    TileBase tile = tilemap.GetTile(position);
                    tileArray[index] = tile;
                    ++index;
                }
            }
        }

        return tileArray;
    }

    /// <summary>
    /// Copies and overwrites all the contents in another Tilemap. The destination
    /// Tilemap is cleared and all the tiles are placed to match the source Tilemap.
    /// </summary>
    /// <param name="destinationTilemap">Destination tilemap.</param>
    /// <param name="other">Tilemap to copy from.</param>
    public static void CopyTilemap(this Tilemap destinationTilemap, Tilemap other)
    {
        // The source tiles are read before the destination is cleared, so the copy still works
        // when both arguments are the same tilemap.
        TilemapContents tilesToCopy = other.GetAllNonEmptyTiles();
        destinationTilemap.ClearAllTiles();
        destinationTilemap.origin = other.origin;
        destinationTilemap.size = other.size;
        // Only non-empty cells are written, so after the clear any hole in the source stays a hole
        // in the destination.
        destinationTilemap.OverwriteTiles(tilesToCopy);
        // Shrinks the bounds back to the painted cells after origin and size were forced to match
        // the source.
        destinationTilemap.ResizeBounds();
    }

    /// <summary>
    /// Puts the given replacement tiles, overwriting existing tiles (if existing). I.e. it
    /// finds all tiles that match the replacement tilemap's x,y bounds and replaces them.
    /// </summary>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="replacementTiles">Replacement tiles.</param>
    /// <param name="offset">Offset.</param>
    public static void OverwriteTilesAtAllDepths(this Tilemap tilemap, Tilemap replacementTiles, Vector3Int offset)
    {
        var bounds = replacementTiles.cellBounds;

        var positions = new System.Collections.Generic.List<Vector3Int>();
        var tiles = new System.Collections.Generic.List<TileBase>();
        // Both bounds are walked inclusively up to xMax and yMax, so the loop also visits one cell
        // past the end on each axis; those cells are normally empty and get skipped.
        for (int x = bounds.xMin; x <= bounds.xMax; x++)
        {
            for (int y = bounds.yMin; y <= bounds.yMax; y++)
            {
                if (replacementTiles.HasTileAtAnyDepth(new Vector2Int(x, y)))
                {
                    // The whole column at the destination is cleared first, so depths that the
                    // replacement leaves empty end up empty rather than keeping old tiles.
                    tilemap.ClearTileAtAllDepths(new Vector2Int(x, y) + offset.GetXY());
                    // Depths come from the replacement map's bounds, so only layers that exist in
                    // that map are copied.
                    for (int depth = bounds.zMin; depth <= bounds.zMax; depth++)
                    {
                        var pos = new Vector3Int(x, y, depth);

                        if (replacementTiles.HasTile(pos))
                        {
                            positions.Add(pos + offset);
                            tiles.Add(replacementTiles.GetTile(pos));
                        }
                    }
                }
            }
        }

        // All tiles are set in one batch after the loops, so the clears above have already been
        // applied when this runs.
        tilemap.SetTiles(positions.ToArray(), tiles.ToArray());
    }

    /// <summary>
    /// Determines whether this instance has a tile at any depth for the specified xyPosition.
    /// </summary>
    /// <returns><c>true</c> if this instance has tile at any depth the specified tilemap xyPosition; otherwise, <c>false</c>.</returns>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="xyPosition">Tilemap xy position.</param>
    public static bool HasTileAtAnyDepth(this Tilemap tilemap, Vector2Int xyPosition)
    {
        return tilemap.GetFrontmostTile(xyPosition) != null;
    }

    /// <summary>
    /// Gets the frontmost tile for the given xyPosition.
    /// </summary>
    /// <returns>The frontmost tile, or null if none exist.</returns>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="xyPosition">Tilemap xy position.</param>
    public static TileBase GetFrontmostTile(this Tilemap tilemap, Vector2Int xyPosition)
    {
        // Depth is scanned from zMax downward, so the highest z that holds a tile counts as
        // frontmost.
        for (int depth = tilemap.cellBounds.zMax; depth >= tilemap.cellBounds.zMin; --depth)
        {
            var pos = new Vector3Int(xyPosition.x, xyPosition.y, depth);
            if (tilemap.HasTile(pos))
            {
                return tilemap.GetTile(pos);
            }
        }

        return null;
    }

    /// <summary>
    /// Overwrite this tilemap with the given TilemapContents. This adds and overwrites tiles in the tilemap
    /// but doesn't remove holes in the tilemap.
    /// </summary>
    /// <param name="destinationTilemap">Destination tilemap.</param>
    /// <param name="contents">Contents.</param>
    /// <param name="disableRuleTileRefresh">If set to <c>true</c> disable automatic tile refresh for RuleTiles.</param>
    public static void OverwriteTiles(this Tilemap destinationTilemap, TilemapContents contents, bool disableRuleTileRefresh = false)
    {
        var positions = contents.GetAllPositions();
        var tiles = contents.GetAllTiles();

        var oldDisableRefresh = RuleTile.DisableRefresh;
        // RuleTile.DisableRefresh is a static flag, so the previous value is put back after the
        // call; otherwise every later tile edit would keep this setting.
        RuleTile.DisableRefresh = disableRuleTileRefresh;
        destinationTilemap.SetTiles(positions, tiles);
        RuleTile.DisableRefresh = oldDisableRefresh;
    }

    /// <summary>
    /// Gets the closest depth of the tilemap's tile to the specified position.
    /// </summary>
    /// <returns>The closest depth index. Returns Int32.MinValue if there are no tiles under this position.</returns>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="position">Position to search.</param>
    public static int GetClosestDepth(this Tilemap tilemap, Vector2Int position)
    {
        // Uses the same top-down scan as GetFrontmostTile but returns the depth; Int32.MinValue is
        // the marker for an empty column.
        for (int depth = tilemap.cellBounds.zMax; depth >= tilemap.cellBounds.zMin; --depth)
        {
            var tile = tilemap.GetTile(new Vector3Int(position.x, position.y, depth));
            if (tile != null)
            {
                return depth;
            }
        }

        return Int32.MinValue;
    }

    /// <summary>
    /// Determines whether this instance is in bounds the specified tilemap cellPosition.
    /// </summary>
    /// <returns><c>true</c> if this instance is in bounds the specified tilemap cellPosition; otherwise, <c>false</c>.</returns>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="cellPosition">Cell position xy.</param>
    public static bool IsCellInBounds(this Tilemap tilemap, Vector2Int cellPosition)
    {
        // The min ends are inclusive, while xMax and yMax are exclusive.
        return cellPosition.x >= tilemap.cellBounds.xMin
        && cellPosition.x < tilemap.cellBounds.xMax
        && cellPosition.y >= tilemap.cellBounds.yMin
        && cellPosition.y < tilemap.cellBounds.yMax;
    }

    /// <summary>
    /// Gets the closest depth in tilemap within bounding box.
    /// </summary>
    /// <returns>The closest depth within bounding box.</returns>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="position">Position.</param>
    public static int GetClosestDepthClamped(this Tilemap tilemap, Vector2Int position)
    {
        // Turns the Int32.MinValue empty marker into zMin, so an empty column reads as the lowest
        // depth.
        return Mathf.Max(
            tilemap.GetClosestDepth(position),
            tilemap.cellBounds.zMin);
    }

    /// <summary>
    /// Clears the tiles at all depths.
    /// </summary>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="coordsXY">Coordinates xy.</param>
    public static void ClearTileAtAllDepths(this Tilemap tilemap, Vector2Int coordsXY)
    {
        var positions = new System.Collections.Generic.List<Vector3Int>();
        for (int depth = tilemap.cellBounds.zMax; depth >= tilemap.cellBounds.zMin; --depth)
        {
            var pos = new Vector3Int(coordsXY.x, coordsXY.y, depth);
            positions.Add(pos);
        }

        // A newly created array is all nulls, so SetTiles clears every depth in the column.
        var nullTiles = new TileBase[positions.Count];
        tilemap.SetTiles(positions.ToArray(), nullTiles);
    }

    /// <summary>
    /// Sets a cube area to use the specified tile.
    /// </summary>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="bounds">Area to set.</param>
    /// <param name="tile">Tile to use for the area.</param>
    public static void SetTilesBlockToSameTile(this Tilemap tilemap, BoundsInt bounds, TileBase tile)
    {
        // SetTilesBlock needs exactly one entry per cell in bounds, so the array length is the
        // product of the three sizes.
        var tiles = new TileBase[bounds.size.x * bounds.size.y * bounds.size.z];
        for (int i = 0; i < tiles.Length; ++i)
        {
            tiles[i] = tile;
        }

        tilemap.SetTilesBlock(bounds, tiles);
    }

    /// <summary>
    /// Adds the offset to all contents and repositions them in the tilemap.
    /// </summary>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="offset">Offset.</param>
    public static void AddOffset(this Tilemap tilemap, Vector3Int offset)
    {
        // Contents are taken before clearing; setting tiles in place could overwrite cells that
        // have not been moved yet.
        TilemapContents newContents = tilemap.GetAllNonEmptyTiles();
        tilemap.ClearAllTiles();

        foreach (var tilemapContentTile in newContents)
        {
            tilemap.SetTile(tilemapContentTile.Key + offset, tilemapContentTile.Value);
        }
    }

    /// <summary>
    /// Extends the tiles as border. Copies the frontmost tiles along each edge
    /// and corner of the bounds outward by width units.
    /// </summary>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="boundsToExtend">Bounds from which to extend.</param>
    /// <param name="width">Width to extend the border.</param>
    public static void ExtendTilesAsBorder(this Tilemap tilemap, BoundsInt boundsToExtend, int width = 1)
    {
        // Extend out the top and bottom edges
        for (int x = 0; x < boundsToExtend.size.x; ++x)
        {
            // Each cell on the bottom row copies its frontmost tile straight down, width times.
            var xyOrigin = boundsToExtend.position.GetXY() + new Vector2Int(x, 0);
            for (int offset = 1; offset <= width; ++offset)
            {
                var destination = xyOrigin + (Vector2Int.down * offset);
                tilemap.CopyTileAtAnyHeightIntoDestination(xyOrigin, destination);
            }
        }

        for (int x = 0; x < boundsToExtend.size.x; ++x)
        {
            // Row size.y - 1 is the top row of the bounds, so copies start just above it.
            var xyOrigin = boundsToExtend.position.GetXY() + new Vector2Int(x, boundsToExtend.size.y - 1);
            for (int offset = 1; offset <= width; ++offset)
            {
                var destination = xyOrigin + (Vector2Int.up * offset);
                tilemap.CopyTileAtAnyHeightIntoDestination(xyOrigin, destination);
            }
        }

        // Extend out the left and right edges
        for (int y = 0; y < boundsToExtend.size.y; ++y)
        {
            var xyOrigin = boundsToExtend.position.GetXY() + new Vector2Int(0, y);
            for (int offset = 1; offset <= width; ++offset)
            {
                var destination = xyOrigin + (Vector2Int.left * offset);
                tilemap.CopyTileAtAnyHeightIntoDestination(xyOrigin, destination);
            }
        }

        for (int y = 0; y < boundsToExtend.size.y; ++y)
        {
            var xyOrigin = boundsToExtend.position.GetXY() + new Vector2Int(boundsToExtend.size.x - 1, y);
            for (int offset = 1; offset <= width; ++offset)
            {
                var destination = xyOrigin + (Vector2Int.right * offset);
                tilemap.CopyTileAtAnyHeightIntoDestination(xyOrigin, destination);
            }
        }

        // Extend out the corners
        // Bottom left
        var blOrigin = new Vector2Int(boundsToExtend.xMin, boundsToExtend.yMin);
        for (int xOffset = 1; xOffset <= width; ++xOffset)
        {
            for (int yOffset = 1; yOffset <= width; ++yOffset)
            {
                // Each corner fills a width x width block from its corner cell, so for width 2
                // each corner adds 4 cells.
                tilemap.CopyTileAtAnyHeightIntoDestination(blOrigin, blOrigin + (Vector2Int.left * xOffset) + (Vector2Int.down * yOffset));
            }
        }

        // Bottom Right
        var brOrigin = new Vector2Int(boundsToExtend.xMax - 1, boundsToExtend.yMin);
        for (int xOffset = 1; xOffset <= width; ++xOffset)
        {
            for (int yOffset = 1; yOffset <= width; ++yOffset)
            {
                tilemap.CopyTileAtAnyHeightIntoDestination(brOrigin, brOrigin + (Vector2Int.right * xOffset) + (Vector2Int.down * yOffset));
            }
        }

        // Top Right
        var trOrigin = new Vector2Int(boundsToExtend.xMax - 1, boundsToExtend.yMax - 1);
        for (int xOffset = 1; xOffset <= width; ++xOffset)
        {
            for (int yOffset = 1; yOffset <= width; ++yOffset)
            {
                tilemap.CopyTileAtAnyHeightIntoDestination(trOrigin, trOrigin + (Vector2Int.right * xOffset) + (Vector2Int.up * yOffset));
            }
        }

        // Top Left
        var tlOrigin = new Vector2Int(boundsToExtend.xMin, boundsToExtend.yMax - 1);
        for (int xOffset = 1; xOffset <= width; ++xOffset)
        {
            for (int yOffset = 1; yOffset <= width; ++yOffset)
            {
                tilemap.CopyTileAtAnyHeightIntoDestination(tlOrigin, tlOrigin + (Vector2Int.left * xOffset) + (Vector2Int.up * yOffset));
            }
        }
    }

    /// <summary>
    /// Copies the tile at any height into destination.
    /// </summary>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="copyPosition">Copy position, the xy position to copy from.</param>
    /// <param name="destinationPosition">Destination position, the xy location to place the copied tile.</param>
    private static void CopyTileAtAnyHeightIntoDestination(
        this Tilemap tilemap,
        Vector2Int copyPosition,
        Vector2Int destinationPosition)
    {
        var depth = tilemap.GetClosestDepth(copyPosition);
        // A column with no tile returns Int32.MinValue, and then nothing is copied.
        if (depth > Int32.MinValue)
        {
            var copyLocation = new Vector3Int(
                                 copyPosition.x,
                                 copyPosition.y,
                                 depth);

            var tileToCopy = tilemap.GetTile(copyLocation);
            // The copied tile keeps the same depth it had at the source.
            var destinationLocation = new Vector3Int(
                                          destinationPosition.x,
                                          destinationPosition.y,
                                          depth);
            tilemap.SetTile(destinationLocation, tileToCopy);
        }
    }

    /// <summary>
    /// This code was useful to consume an error in TilemapRenderer that throws an InvalidOperationException
    /// sometimes.
    /// </summary>
    /// <param name="tilemap">Tilemap.</param>
    private static void ConsumeUnityErrorInSetTilesBlock(Tilemap tilemap)
    {
        // Private and not called from anything shown here; it clears the whole tilemap before
        // writing a 1x1x1 block.
        tilemap.ClearAllTiles();

        // Should fix the InvalidOperationException bug (by stomping the tile map, probably)...
        tilemap.SetTilesBlock(
            new BoundsInt(Vector3Int.zero, Vector3Int.one),
            new TileBase[]
            {
                ScriptableObject.CreateInstance<HeightMarkupGroundTile>(), null, null
            });
    }
}
