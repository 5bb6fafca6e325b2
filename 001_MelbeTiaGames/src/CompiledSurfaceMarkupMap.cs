/*
 * Holds a flat, single-layer grid of surface tiles with the same indexing and bounds-checked reads
 * as the height map, but without a height range: Bounds is always one cell deep at z 0. Copies of
 * this struct share one tile array.
 */
using System;
using UnityEngine;

[Serializable]
public struct CompiledSurfaceMarkupMap : IEquatable<CompiledSurfaceMarkupMap> {
    [SerializeField]
    private Vector2Int size;
    [SerializeField]
    private Vector2Int origin;
    [SerializeField]
    private CompiledSurfaceMarkupMapTile[] contents;

    public CompiledSurfaceMarkupMap(Vector2Int size) {
        this.contents = new CompiledSurfaceMarkupMapTile[size.x * size.y];
        this.size = size;
        this.origin = Vector2Int.zero;
    }

    public BoundsInt Bounds {
        // Depth is fixed at 1 because this map tracks no height range.
        get { return new BoundsInt(0, 0, 0, Size.x, Size.y, 1); }
    }

    public Vector2Int Size {
        get { return this.size; }
    }

    public Vector2Int Origin {
        get { return origin; }
        set { this.origin = value; }
    }

    public Vector3 CellSize {
        // Fixed at 16 by 16 in x and y with zero z, matching the height map.
        get { return new Vector3(16f, 16f, 0); }
    }

    public CompiledSurfaceMarkupMapTile GetTileDataAtCell(int x, int y) {
        return GetTileDataAtCell(new Vector2Int(x, y));
    }
    
    public CompiledSurfaceMarkupMapTile GetTileDataAtCell(Vector2Int cell) {
        if (!this.IsCoordinateInBounds(cell)) {
            throw new ArgumentOutOfRangeException("cell", string.Format("Trying to GetTileData at a cell {0} that's out of the bounds {1} of the SurfaceMarkupMap.", cell, Bounds));
        }
        int index = GridMath.ConvertCoordinateToIndex(cell, Size.x);
        return contents[index];
    }

    public void SetTile(int x, int y, CompiledSurfaceMarkupMapTile tile) {
        // Overwrites the slot directly; unlike the height map, there is no cached state to update.
        int index = GridMath.ConvertCoordinateToIndex(new Vector2Int(x, y), Size.x);
        contents[index] = tile;
    }

    public void SetTile(Vector2Int coordinate, CompiledSurfaceMarkupMapTile tile) {
        this.SetTile(coordinate.x, coordinate.y, tile);
    }
    
    public override bool Equals(object obj) {
        if (!(obj is CompiledSurfaceMarkupMap)) {
            return false;
        }
        
        return Equals((CompiledSurfaceMarkupMap) obj);
    }

    public bool Equals(CompiledSurfaceMarkupMap other) {
        // Unlike the height map, equality checks Origin as well as Size, then compares tiles slot
        // by slot.
        if (this.Size != other.Size) {
            return false;
        }
        if (this.Origin != other.Origin) {
            return false;
        }
        
        for (int i = 0; i < contents.Length; ++i) {
            CompiledSurfaceMarkupMapTile tile = contents[i];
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

    public bool IsCoordinateInBounds(Vector2Int coordinate) {
        // Uses the same half-open check as the height map: 0 to Size-1 on each axis.
        return (coordinate.x >= 0 && coordinate.x < this.Size.x && coordinate.y >= 0 && coordinate.y < this.Size.y);
    }
}
