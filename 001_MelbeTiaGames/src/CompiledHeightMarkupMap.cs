/*
 * Stores a rectangular grid of height tiles in a flat array indexed through GridMath with Size.x
 * as the row width, and caches a min/max height that feeds the three-dimensional Bounds. Writes go
 * through SetTile, which widens that cached range. AddHeightToAllTiles shifts every tile through
 * SetTile, and RefreshTilesForNeighbors recomputes LowHeight for diagonal tiles from the Height of
 * their neighbors. Because this is a struct holding an array, copies share one tile array but each
 * keeps its own size, origin and cached range.
 */
using System;
using UnityEngine;

[Serializable]
public struct CompiledHeightMarkupMap : IEquatable<CompiledHeightMarkupMap> {
    [SerializeField]
    private Vector2Int size;
    [SerializeField]
    private Vector2Int origin;
    [SerializeField]
    private Vector2Int cachedHeightBounds;
    [SerializeField]
    private CompiledHeightMarkupTile[] contents;

    public CompiledHeightMarkupMap(Vector2Int size) {
        this.contents = new CompiledHeightMarkupTile[size.x * size.y];
        this.size = size;
        this.origin = Vector2Int.zero;
        this.cachedHeightBounds = Vector2Int.zero;
    }

    public BoundsInt Bounds {
        // Spans the grid in x and y and the cached height range in z; for heights from -2 to 5, z
        // starts at -2 and the depth is 5 - (-2) + 1 = 8.
        get { return new BoundsInt(0, 0, cachedHeightBounds.x, Size.x, Size.y, cachedHeightBounds.y - cachedHeightBounds.x + 1); }
    }

    public Vector2Int Size {
        get { return this.size; }
    }

    public Vector2Int Origin {
        get { return origin; }
        set { this.origin = value; }
    }

    public Vector3 CellSize {
        get { return new Vector3(16f, 16f, 0); }
    }

    public CompiledHeightMarkupTile GetTileDataAtCell(int x, int y) {
        return GetTileDataAtCell(new Vector2Int(x, y));
    }
    
    public CompiledHeightMarkupTile GetTileDataAtCell(Vector2Int cell) {
        if (!this.IsCoordinateInBounds(cell)) {
            throw new ArgumentOutOfRangeException("cell", string.Format("Trying to GetTileData at a cell {0} that's out of the bounds {1} of the HeightMarkupMap.", cell, Bounds));
        }
        int index = GridMath.ConvertCoordinateToIndex(cell, Size.x);
        return contents[index];
    }

    public void SetTile(int x, int y, CompiledHeightMarkupTile tile) {
        int index = GridMath.ConvertCoordinateToIndex(new Vector2Int(x, y), Size.x);
        contents[index] = tile;
        // Widens the cached range to include the new height; overwriting a tile never narrows it,
        // so Bounds can stay larger than the current contents.
        this.cachedHeightBounds = new Vector2Int(Mathf.Min(cachedHeightBounds.x, tile.Height), Mathf.Max(cachedHeightBounds.y, tile.Height));
    }

    public void SetTile(Vector2Int coordinate, CompiledHeightMarkupTile tile) {
        this.SetTile(coordinate.x, coordinate.y, tile);
    }

    /// <summary>
    /// Recomputes LowHeight for every cell in place; neighbor lookups read only Height, which this
    /// loop never changes, so the visiting order does not affect the results.
    /// </summary>
    public void RefreshTilesForNeighbors() {
        for (int gridY = 0; gridY < Size.y; ++gridY) {
            for (int gridX = 0; gridX < Size.x; ++gridX) {
                Vector2Int cell = new Vector2Int(gridX, gridY);
                int index = GridMath.ConvertCoordinateToIndex(cell, Size.x);
                sbyte newLowHeight = GetLowHeightBasedOnNeighborsAtCell(cell);
                contents[index].LowHeight = newLowHeight;
            }
        }
    }

    /// <summary>
    /// For a diagonal tile, returns the lowest Height among the cells one step right and one step
    /// down, after rotating those offsets by the tile's rotation; with an identity rotation, cell
    /// (3,4) checks (4,4) and (3,3). Off-grid neighbors are skipped, and if both are off-grid the
    /// tile keeps its current LowHeight, as non-diagonal tiles always do.
    /// </summary>
    private sbyte GetLowHeightBasedOnNeighborsAtCell(Vector2Int cell) {
        int index = GridMath.ConvertCoordinateToIndex(cell, Size.x);
        CompiledHeightMarkupTile tile = contents[index];
        // Starts at the largest sbyte so the first in-bounds neighbor always replaces it.
        sbyte newLowHeight = sbyte.MaxValue;
        if (tile.IsDiagonal) {
            // Take the lowest height of the neighbors to the right and below, rotated with the tile.
            Quaternion tileRotation = tile.GetQuaternionForRotation();
            bool foundNeighbor = false;
            foreach (Vector2Int neighborDirection in new Vector2Int[] { Vector2Int.right, Vector2Int.down }) {
                Vector3 neighborCellOffset = new Vector3(neighborDirection.x, neighborDirection.y, 0);
                Vector3 rotatedCellOffset = tileRotation * neighborCellOffset;
                // Rounding snaps the rotated offset back to whole cells, absorbing floating-point
                // error from the quaternion.
                Vector2Int neighborCell = cell + Vector2Int.RoundToInt(rotatedCellOffset);
                if (!IsCoordinateInBounds(neighborCell)) {
                    continue;
                }
                int neighborIndex = GridMath.ConvertCoordinateToIndex(neighborCell, Size.x);
                newLowHeight = (sbyte)Mathf.Min(contents[neighborIndex].Height, newLowHeight);
                foundNeighbor = true;
            }

            return foundNeighbor ? newLowHeight : tile.LowHeight;
        } else {
            return contents[index].LowHeight;
        }
    }

    /// <summary>
    /// Shifts every tile's Height and LowHeight by the same amount, keeping the gap between them; a
    /// zero shift returns early. Each tile goes back through SetTile, so the cached range widens to
    /// cover the shifted heights without dropping the old ones.
    /// </summary>
    public void AddHeightToAllTiles(sbyte height) {
        if (height == 0) {
            return;
        }

        for (int gridRow = 0; gridRow < Size.y; ++gridRow) {
            for (int gridColumn = 0; gridColumn < Size.x; ++gridColumn) {
                CompiledHeightMarkupTile oldTile = GetTileDataAtCell(gridColumn, gridRow);

                // Clamp our height to the maximum we can.
                int newHeight = oldTile.Height + height;
                // Above the sbyte maximum, Height is pinned and LowHeight keeps its old distance
                // below it: Height 120 and LowHeight 100 plus 20 gives 140, so Height becomes 127
                // and LowHeight 107.
                if (newHeight > sbyte.MaxValue) {
                    int lowHeightDifference = (oldTile.Height - oldTile.LowHeight);
                    oldTile.Height = sbyte.MaxValue;
                    oldTile.LowHeight = (sbyte) (oldTile.Height - lowHeightDifference);
                } else {
                    oldTile.Height = (sbyte) newHeight;
                    oldTile.LowHeight += height;
                }
                
                this.SetTile(gridColumn, gridRow, oldTile);
            }
        }
    }

    /// <summary>
    /// Scans every tile and extends the cached range to cover any height outside it; because it
    /// starts from the current range, it can widen it but never narrow it.
    /// </summary>
    public void CompressBounds() {
        Vector2Int newBounds = cachedHeightBounds;
        for (int i = 0; i < contents.Length; ++i) {
            CompiledHeightMarkupTile tile = contents[i];
            if (tile.Height < newBounds.x) {
                newBounds.x = tile.Height;
            } 
            if (tile.Height > newBounds.y) {
                newBounds.y = tile.Height;
            }
        }
        this.cachedHeightBounds = newBounds;
    }

    public override bool Equals(object obj) {
        if (!(obj is CompiledHeightMarkupMap)) {
            return false;
        }
        
        return Equals((CompiledHeightMarkupMap) obj);
    }

    public bool Equals(CompiledHeightMarkupMap other) {
        // Comparing Bounds checks Size and the cached height range but not Origin, so maps that
        // differ only in Origin are equal, while maps with equal tiles but different cached ranges
        // are not.
        if (this.Bounds != other.Bounds) {
            return false;
        }

        for (int i = 0; i < contents.Length; ++i) {
            CompiledHeightMarkupTile tile = contents[i];
            if (!tile.Equals(other.contents[i])) {
                return false;
            }
        }
        
        return true;
    }

    public override int GetHashCode() {
        // Hashes the array reference, so struct copies that share one array hash alike.
        return contents.GetHashCode();
    }

    /// <summary>
    /// Bounds are half-open, 0 to Size-1 on each axis; reads and the neighbor search rely on this
    /// check.
    /// </summary>
    public bool IsCoordinateInBounds(Vector2Int coordinate) {
        return (coordinate.x >= 0 && coordinate.x < this.Size.x && coordinate.y >= 0 && coordinate.y < this.Size.y);
    }
}
