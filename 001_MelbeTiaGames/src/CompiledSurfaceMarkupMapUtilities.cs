using System;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Utilities for creating surface markup tilemaps using simple classes as our base type
/// as opposed to relying on the tilemap
/// </summary>
public static class CompiledSurfaceMarkupMapUtilities
{
    /// <summary>
    /// Flattens params <see cref="CompiledSurfaceMarkupMap"/>(when length is only one, this just
    /// copies the value of that <see cref="CompiledSurfaceMarkupMap"/> into the write <see cref="CompiledSurfaceMarkupMap"/>)
    /// </summary>
    public static void FlattenSurfaceMarkupMaps(ref CompiledSurfaceMarkupMap writeLayer, Vector2Int offset, params CompiledSurfaceMarkupMap[] layers)
    {
        // Null or empty input leaves writeLayer untouched.
        if (layers == null || layers.Length == 0)
        {
            return;
        }

        // First pass checks only. If any layer falls outside writeLayer, nothing at all is
        // written, so the merge never ends up half applied.
        for(int i=0;i<layers.Length;i++)
        {
            // Zero-size layers hold no cells and are left out of the bounds check.
            if(layers[i].Size == Vector2Int.zero)
            {
                continue;
            }

            BoundsInt layerBounds = layers[i].Bounds;
            // xMax and yMax are exclusive, so one is taken off to get the last occupied cell. For
            // example, a layer with bounds 0..4, origin (2,0) and offset (1,1) has its last cell
            // at (6,4).
            Vector2Int layerBoundsMax = new Vector2Int(layerBounds.xMax, layerBounds.yMax) + layers[i].Origin + offset - Vector2Int.one;
            Vector2Int layerBoundsMin = new Vector2Int(layerBounds.xMin, layerBounds.yMin) + layers[i].Origin + offset;

            if (!writeLayer.Bounds.Contains(new Vector3Int(layerBoundsMax.x, layerBoundsMax.y, 0)) ||
                !writeLayer.Bounds.Contains(new Vector3Int(layerBoundsMin.x, layerBoundsMin.y, 0)))
            {
                return;
            }
        }

        // Layers are written in array order, so a later layer overwrites earlier ones wherever its
        // cell is non-empty.
        for (int i = 0; i < layers.Length; i++)
        {
            for (int j = 0; j < layers[i].Size.y; j++)
            {
                for (int k = 0; k < layers[i].Size.x; k++)
                {
                    Vector2Int localCell = new Vector2Int(k, j);
                    Vector2Int writeCell = localCell + layers[i].Origin + offset;
                    CompiledSurfaceMarkupMapTile data = layers[i].GetTileDataAtCell(localCell);
                    // Empty cells are skipped, so lower layers show through gaps in later ones.
                    if (!data.IsEmpty)
                    {
                        writeLayer.SetTile(writeCell, data);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Populates the SurfaceMarkupTilemap with the data from a <see cref="CompiledSurfaceMarkupMap"/>
    /// </summary>
    /// <param name="markup">The markup layer to use to populate the tilemap</param>
    /// <param name="surfaceTiles">The surface tiles to fill the layer with</param>
    /// <param name="tilemap">The tilemap to populate with the markup</param>
    public static void PopulateSurfaceMarkupTilemap(this CompiledSurfaceMarkupMap markup, SurfaceTiles surfaceTiles, ref Tilemap tilemap)
    {
        // The tilemap is cleared first, so only the markup's cells remain afterwards.
        tilemap.ClearAllTiles();

        for (int i = 0; i < markup.Size.y; i++)
        {
            for (int j = 0; j < markup.Size.x; j++)
            {
                Vector2Int localCellPosition = new Vector2Int(j, i);
                CompiledSurfaceMarkupMapTile tile = markup.GetTileDataAtCell(localCellPosition);
                SurfaceMarkupTile surfaceTile = null;
                if (!tile.IsEmpty)
                {
                    if (tile.IsEraserTile && surfaceTiles.EraserTile != null)
                    {
                        Vector2Int eraserPosition = markup.Origin + localCellPosition;
                        tilemap.SetTile(new Vector3Int(eraserPosition.x, eraserPosition.y, surfaceTiles.EraserTile.SurfaceTilemapZ), surfaceTiles.EraserTile);
                    }

                    // Each set surface gets its own tile at that surface's tilemap Z, so stacked
                    // surfaces come back as separate layers.
                    foreach (SurfaceID surface in tile.GetAllSetSurfaces())
                    {
                        // An eraser cell has no surface bits set, so this branch is never reached
                        // for it; eraser tiles are written before this loop instead.
                        if (tile.IsEraserTile)
                        {
                            surfaceTile = surfaceTiles.EraserTile;
                        }
                        else if (tile.IsSurfaceDiagonal(surface))
                        {
                            surfaceTile = surfaceTiles.GetDiagonalSurfaceTileForSurface(surface);
                        }
                        else
                        {
                            surfaceTile = surfaceTiles.GetSurfaceTileForSurface(surface);
                        }

                        Vector2Int tilemapPosition = markup.Origin + localCellPosition;
                        // surfaceTile comes from the configured lookup and may be null if no tile
                        // is assigned; such surfaces are skipped.
                        if (surfaceTile == null)
                        {
                            continue;
                        }

                        tilemap.SetTile(new Vector3Int(tilemapPosition.x, tilemapPosition.y, surfaceTile.SurfaceTilemapZ), surfaceTile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Convert a <see cref="Tilemap"/> containing <see cref="SurfaceMarkupTile"/> into a <see cref="CompiledSurfaceMarkupMap"/>
    /// </summary>
    /// <param name="surfaceTilemap">Surface tilemap.</param>
    public static CompiledSurfaceMarkupMap GenerateFromSurfaceMarkupTilemap(Tilemap surfaceTilemap)
    {
        // Bounds are shrunk to the painted area first, so the compiled map has no empty margin and
        // Origin is the first painted cell.
        surfaceTilemap.CompressBounds();
        Vector2Int size = surfaceTilemap.cellBounds.size.GetXY();
        CompiledSurfaceMarkupMap map = new CompiledSurfaceMarkupMap(size);
        for (int j = surfaceTilemap.cellBounds.yMin; j < surfaceTilemap.cellBounds.yMax; j++)
        {
            for (int i = surfaceTilemap.cellBounds.xMin; i < surfaceTilemap.cellBounds.xMax; i++)
            {
                // Cells are stored relative to cellBounds.min; Origin, set below, maps them back
                // to tilemap coordinates.
                map.SetTile(i - surfaceTilemap.cellBounds.xMin, j - surfaceTilemap.cellBounds.yMin, ConvertCellInSurfaceMarkupToData(surfaceTilemap, new Vector2Int(i, j)));
            }
        }

        map.Origin = surfaceTilemap.cellBounds.position.GetXY();
        return map;
    }

    /// <summary>
    /// Converts a cell in a Tilemap of SurfaceMarkupTile into a CompiledSurfaceMarkupMapTile, which is 
    /// suitable for storing in the CompiledSurfaceMarkupMapTile (as a tile type)
    /// </summary>
    private static CompiledSurfaceMarkupMapTile ConvertCellInSurfaceMarkupToData(Tilemap tilemap, Vector2Int cell)
    {
        TileBase tile = tilemap.GetFrontmostTile(cell);
        CompiledSurfaceMarkupMapTile tileData = new CompiledSurfaceMarkupMapTile();
        if (tile == null)
        {
            return tileData;
        }

        // A non-SurfaceMarkupTile in the stack makes the cast throw, and the cell then compiles as
        // empty.
        try
        {
            tileData = GetCompiledTileDataForSurfaceMarkupTileAtPosition(tilemap, cell);
        }
        catch (InvalidCastException)
        {
            return tileData;
        }

        return tileData;
    }

    /// <summary>
    /// Gets the data that represents the surfaces set for a cell in a surface markup tilemap
    /// </summary>
    private static CompiledSurfaceMarkupMapTile GetCompiledTileDataForSurfaceMarkupTileAtPosition(
        Tilemap surfaceMarkupTilemap,
        Vector2Int position)
    {
        CompiledSurfaceMarkupMapTile tile = new CompiledSurfaceMarkupMapTile();
        int allSurfaces = 0;
        int allDiagonalSurfaces = 0;

        // For each z, get the tile
        for (int i = surfaceMarkupTilemap.cellBounds.zMin; i < surfaceMarkupTilemap.cellBounds.zMax; i++)
        {
            var zPosition = new Vector3Int(position.x, position.y, i);
            TileBase tileBase = surfaceMarkupTilemap.GetTile(zPosition);
            var surfaceMarkupTileAtZ = (SurfaceMarkupTile)tileBase;
            if (surfaceMarkupTileAtZ != null)
            {
                // An eraser at any Z overrides the whole cell and discards bits already collected
                // at lower Z.
                if(surfaceMarkupTileAtZ.IsSurfaceEraserTile)
                {
                    tile.IsEraserTile = true;
                    tile.Surfaces = 0;
                    tile.DiagonalSurfaces = 0;
                    return tile;
                }

                // Get the value at the specific Z location
                int zBit = 1 << i;
                allSurfaces |= zBit;
                if (surfaceMarkupTileAtZ.IsDiagonal)
                {
                    allDiagonalSurfaces |= zBit;
                }
            }
        }

        tile.Surfaces = allSurfaces;
        tile.DiagonalSurfaces = allDiagonalSurfaces;
        return tile;
    }

    /// <summary>
    /// A custom class container theat saves the surface to a <see cref="SurfaceMarkupTile"/> which will visually represent it in this editor
    /// </summary>
    [Serializable]
    public class SurfaceTiles
    {
        /// <summary>
        /// An eraser tile, which we remove data with
        /// </summary>
        public SurfaceMarkupTile EraserTile;

        /// <summary>
        /// Grass, Dirt, Pit, WaterShallow, WaterDeep, MuckShallow, MuckDeep, Acid, Ice, Quicksand
        /// </summary>
        [SerializeField]
        private SurfaceToSurfaceTile[] tilesForSurfaces = new SurfaceToSurfaceTile[]
        {
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Grass, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Dirt, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Pit, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.WaterShallow, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.WaterDeep, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.MuckShallow, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.MuckDeep, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Acid, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Ice, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Quicksand, Tile = null },
        };

        /// <summary>
        /// Grass, Dirt, Pit, WaterShallow, WaterDeep, MuckShallow, MuckDeep, Acid, Ice, Quicksand
        /// </summary>
        [SerializeField]
        private SurfaceToSurfaceTile[] diagonalTilesForSurfaces = new SurfaceToSurfaceTile[]
        {
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Grass, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Dirt, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Pit, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.WaterShallow, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.WaterDeep, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.MuckShallow, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.MuckDeep, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Acid, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Ice, Tile = null },
            new SurfaceToSurfaceTile(){ Surface = SurfaceID.Quicksand, Tile = null },
        };

        /// <summary>
        /// Gets the surface tile for surface.
        /// </summary>
        /// <returns>The surface tile for surface.</returns>
        /// <param name="surface">Surface.</param>
        public SurfaceMarkupTile GetSurfaceTileForSurface(SurfaceID surface)
        {
            foreach (var surfaceToTilePair in this.tilesForSurfaces)
            {
                // The first entry matching the surface wins; a surface missing from the array
                // gives null.
                if (surfaceToTilePair.Surface == surface)
                {
                    return surfaceToTilePair.Tile;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the diagonal surface tile for surface.
        /// </summary>
        /// <returns>The diagonal surface tile for surface.</returns>
        /// <param name="surface">Surface.</param>
        public SurfaceMarkupTile GetDiagonalSurfaceTileForSurface(SurfaceID surface)
        {
            foreach (var surfaceToTilePair in this.diagonalTilesForSurfaces)
            {
                if (surfaceToTilePair.Surface == surface)
                {
                    return surfaceToTilePair.Tile;
                }
            }

            return null;
        }

        /// <summary>
        /// Data structure for painting surfaces
        /// </summary>
        [Serializable]
        public class SurfaceToSurfaceTile
        {
            /// <summary>
            /// Lookups match on Surface, so each SurfaceID should appear at most once per array.
            /// </summary>
            public SurfaceID Surface;
            public SurfaceMarkupTile Tile;
        }
    }
}
