using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;
using System;

public static class CompiledHeightMarkupMapUtilities
{
    /// <summary>
    /// Flattens the given height makup maps together.
    /// </summary>
    /// <param name="baseLayer">Base layer. The rest will layer on top of it.</param>
    /// <param name="offset">Offset. Ideally this is blockDimension * markerPosition + worldPosition</param>
    /// <param name="layers">Ordered list of additional layers that will be flattened onto the base layer. Lower index are lower priority</param>
    public static void FlattenHeightMarkupMaps(ref CompiledHeightMarkupMap baseLayer, Vector3Int offset, params CompiledHeightMarkupMap[] layers)
    {
        // Layers are applied in array order, so a later layer's non-empty cell overwrites an
        // earlier one. Empty cells never erase what lies beneath.
        foreach (CompiledHeightMarkupMap layer in layers)
        {
            for (int y = 0; y < layer.Size.y; ++y)
            {
                for (int x = 0; x < layer.Size.x; ++x)
                {
                    CompiledHeightMarkupTile tile = layer.GetTileDataAtCell(x, y);
                    if (!tile.IsEmpty)
                    {
                        // Converts a local cell to base-layer coordinates. For example, origin
                        // (2,3), cell (1,1) and offset (10,0,z) give (13,4).
                        Vector2Int cell = layer.Origin + new Vector2Int(x, y) + offset.GetXY();
                        if (!baseLayer.IsCoordinateInBounds(cell))
                        {
                            // Throws partway through the loop, so the base layer may already have
                            // been partially written.
                            throw new IndexOutOfRangeException(
                                string.Format("Trying to flatten a tile at destination {0} that's out of the bounds of the base layer [{1}]. ", cell, baseLayer.Bounds) +
                                "Make sure all layers you are flattening are contained by the base layer, including their Origins and offset.");
                        }

                        // offset.z raises the whole layer. The sum is cast to sbyte and wraps
                        // outside -128..127; for example, 120 + 10 gives -126.
                        tile.Height = (sbyte)(tile.Height + offset.z);
                        tile.LowHeight = (sbyte)(tile.LowHeight + offset.z);
                        baseLayer.SetTile(cell, tile);
                    }
                }
            }
        }

        // Runs after all layers are written, so that neighbour-dependent tiles see the final
        // merged cells.
        baseLayer.RefreshTilesForNeighbors();
        baseLayer.CompressBounds();
    }

    /// <summary>
    /// Generate a CompiledHeightMarkupTilemap based on the given HeightMarkupTilemap.
    /// You can use this to generate a flattened binary tilemap.
    /// </summary>
    /// <returns>The from height markup tilemap.</returns>
    /// <param name="heightTilemap">Height tilemap.</param>
    public static CompiledHeightMarkupMap GenerateFromHeightMarkupTilemap(Tilemap heightTilemap)
    {
        // Compressing first trims the bounds to the tiles that are actually used, keeping the
        // compiled array minimal and the origin tight.
        heightTilemap.CompressBounds();
        Vector2Int size = heightTilemap.cellBounds.size.GetXY();
        CompiledHeightMarkupMap compiledTilemap = new CompiledHeightMarkupMap(size);
        for (int y = heightTilemap.cellBounds.yMin; y < heightTilemap.cellBounds.yMax; ++y)
        {
            for (int x = heightTilemap.cellBounds.xMin; x < heightTilemap.cellBounds.xMax; ++x)
            {
                // Writes at zero-based local indices. The real position is kept in Origin.
                compiledTilemap.SetTile(
                    x - heightTilemap.cellBounds.xMin,
                    y - heightTilemap.cellBounds.yMin,
                    ConvertCellInHeightMarkupToData(heightTilemap, new Vector2Int(x, y)));
            }
        }

        // Now we have enough info to calculate the origin properly
        compiledTilemap.Origin = heightTilemap.cellBounds.position.GetXY();

        return compiledTilemap;
    }

    /// <summary>
    /// Populates a Tilemap based on the height markup in the compiled height markup tilemap, including ramps and flat tiles.
    /// </summary>
    /// <param name="markup">Markup.</param>
    /// <param name="groundTile">Ground tile.</param>
    /// <param name="groundDiagonalTile">Ground diagonal tile.</param>
    /// <param name="rampTile">Ramp tile.</param>
    /// <param name="tilemap">Tilemap.</param>
    public static void PopulateHeightMarkupTilemap(
        this CompiledHeightMarkupMap markup,
        TileBase groundTile,
        TileBase groundDiagonalTile,
        TileBase rampTile,
        ref Tilemap tilemap)
    {
        // Clears the tilemap first because empty cells still place a null tile and would otherwise
        // leave stale tiles at other depths.
        tilemap.ClearAllTiles();

        for (int y = 0; y < markup.Size.y; ++y)
        {
            for (int x = 0; x < markup.Size.x; ++x)
            {
                Vector2Int localCell = new Vector2Int(x, y);
                CompiledHeightMarkupTile tileData = markup.GetTileDataAtCell(localCell);
                TileBase tileToPlace = null;
                if (!tileData.IsEmpty)
                {
                    if (tileData.IsDiagonal)
                    {
                        tileToPlace = groundDiagonalTile;
                    }
                    else if (tileData.IsRamp)
                    {
                        tileToPlace = rampTile;
                    }
                    else
                    {
                        tileToPlace = groundTile;
                    }
                }

                Vector2Int worldCell = markup.Origin + localCell;
                // Uses the tile height as the Z cell, so each height sits on its own depth slice.
                // An empty tile places null at Z 0.
                tilemap.SetTile(new Vector3Int(worldCell.x, worldCell.y, tileData.Height), tileToPlace);
            }
        }
    }

    private static CompiledHeightMarkupTile ConvertCellInHeightMarkupToData(Tilemap tilemap, Vector2Int cell)
    {
        CompiledHeightMarkupTile tileVal = default(CompiledHeightMarkupTile);
        // int.MinValue from GetClosestDepth is treated as meaning there is no tile in this column.
        int cellDepth = tilemap.GetClosestDepth(cell);
        if (cellDepth == int.MinValue)
        {
            // No tile here, leave height markup as its default for compactness
            return tileVal;
        }
        else
        {
            Vector3Int worldCell = new Vector3Int(cell.x, cell.y, cellDepth);

            // The hard cast throws if the tilemap holds any tile type that is not a
            // HeightMarkupTile.
            HeightMarkupTile markupTile = (HeightMarkupTile)tilemap.GetTile(worldCell);
            tileVal.TileID = CompiledHeightMarkupTile.BiomeTileIDToHeightMarkupTileID(markupTile.GetBiomeTileID(worldCell, tilemap));
            // Heights are truncated to sbyte, so values outside -128..127 wrap.
            tileVal.Height = (sbyte)markupTile.GetHighHeight(worldCell, tilemap);
            tileVal.LowHeight = (sbyte)markupTile.GetLowHeight(worldCell, tilemap);

            tileVal.SetRotationFromTransformRotation(markupTile.GetRotation(worldCell, tilemap));

            if (tileVal.IsRamp)
            {
                // A ramp BiomeTileID implies a HeightMarkupRampTile. Otherwise this cast throws.
                HeightMarkupRampTile.RampInfo rampInfo = ((HeightMarkupRampTile)markupTile).GetRampInfo(tilemap, worldCell);
                // Index and size are truncated to byte, so ramps longer than 255 tiles wrap.
                tileVal.RampIndex = (byte)rampInfo.TileIndex;
                tileVal.RampSize = (byte)rampInfo.Size;
            }
        }

        return tileVal;
    }
}
