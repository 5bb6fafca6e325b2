/*
 * Marks tilemap cells with a surface type and draws them, mapping each surface to a fixed sorting
 * Z value and back again. A plain tile draws its regular sprite unrotated. A diagonal tile reads
 * the four edge-adjacent cells in both GetTileData and GetTransformation to choose a rotation, and
 * tints itself magenta when those neighbors don't form a corner. RefreshTile repaints the
 * surrounding cells too, because a neighboring diagonal's look depends on whether this cell is
 * filled. The sibling and eraser settings are only stored and exposed here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

[Serializable]
public class SurfaceMarkupTile : TileBase
{
    // Order of Z values for surfaces determines sorting.
    private static readonly Dictionary<SurfaceID, int> ZSortingForSurfaceIDs = new Dictionary<SurfaceID, int>
    {
        { SurfaceID.Default, 0 },
        { SurfaceID.Grass, 1 },
        { SurfaceID.Dirt, 2 },
        { SurfaceID.Ice, 3 },
        { SurfaceID.Pit, 4 },
        { SurfaceID.WaterShallow, 5 },
        { SurfaceID.WaterDeep, 6 },
        { SurfaceID.MuckShallow, 7 },
        { SurfaceID.MuckDeep, 8 },
        { SurfaceID.Acid, 9 },
        { SurfaceID.Quicksand, 10 }
    };

    [SerializeField]
    private Sprite surfaceTilemapSprite;

    [SerializeField]
    private Sprite surfaceTilemapDiagonalSprite;

    [SerializeField]
    private SurfaceID surface;

    [SerializeField]
    private bool isDiagonal;

    [SerializeField]
    [Tooltip("Sibling is the corresponding Diagonal (or non diagonal, if this is diagonal) tile for this surface.")]
    private TileBase siblingTile;

    [SerializeField]
    private bool isSurfaceEraserTile;

    [SerializeField]
    private Color color = Color.white;

    /// <summary>
    /// Throws ArgumentException if the serialized surface has no entry in the Z table.
    /// </summary>
    public int SurfaceTilemapZ
    {
        get
        {
            return GetSortingZForSurfaceID(SurfaceID);
        }
    }

    public SurfaceID SurfaceID
    {
        get
        {
            return surface;
        }
    }

    public bool IsDiagonal
    {
        get
        {
            return isDiagonal;
        }
    }

    public TileBase SiblingTile
    {
        get
        {
            return siblingTile;
        }
    }

    public bool IsSurfaceEraserTile
    {
        get
        {
            return isSurfaceEraserTile;
        }
    }

    /// <summary>
    /// Looks up the fixed Z for a surface, e.g. Ice gives 3. A SurfaceID missing from the table
    /// throws rather than falling back to a default Z.
    /// </summary>
    public static int GetSortingZForSurfaceID(SurfaceID surface)
    {
        if (!ZSortingForSurfaceIDs.ContainsKey(surface))
        {
            throw new ArgumentException(String.Format("Unreckognized surfaceID [{0}]" +
                                                      "found when trying to GetSortingZ for surface. It may be a new surface" + 
                                                      " that needs to be handled by adding a Z at which the surface resides in the SurfaceMarkupMap.", surface));
        }

        return ZSortingForSurfaceIDs[surface];
    }

    /// <summary>
    /// Reverses GetSortingZForSurfaceID by scanning the table. Every Z in it is distinct, so at
    /// most one key matches, e.g. 5 returns WaterShallow. A Z with no entry throws.
    /// </summary>
    public static SurfaceID GetSurfaceForZSorting(int zSorting)
    {
        foreach (KeyValuePair<SurfaceID, int> kvP in ZSortingForSurfaceIDs)
        {
            if (kvP.Value == zSorting)
            {
                return kvP.Key;
            }
        }

        throw new ArgumentException(String.Format("No ZSorting found when looking for Surface for Z value: [{0}]. Did mappings change since these surfaces were painted?", zSorting));
    }

    /// <summary>
    /// Refreshes the 3x3 block centered on this cell so that neighboring diagonal tiles recompute
    /// their rotation and tint when this cell changes. The center is refreshed inside the loop and
    /// once more after it.
    /// </summary>
    public override void RefreshTile(Vector3Int position, ITilemap tilemap)
    {
        for (int yd = -1; yd <= 1; yd++)
        {
            for (int xd = -1; xd <= 1; xd++)
            {
                Vector3Int nPos = new Vector3Int(position.x + xd, position.y + yd, position.z);
                base.RefreshTile(nPos, tilemap);
            }
        }
        base.RefreshTile(position, tilemap);
    }

    public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
    {
        // LockTransform is set first, and XOR then adds LockColor since it was not yet set. Both
        // locks keep later per-cell transform or color changes on the tilemap from overriding what
        // is set here.
        tileData.flags = TileFlags.LockTransform;
        tileData.flags = tileData.flags ^ TileFlags.LockColor;

        tileData.transform = GetTransformation(position, tilemap);
        tileData.color = color;

        Sprite tilemapSprite = null;
        CardinalNeighbors neighbors = GetCardinalNeighborsAtPosition(position, tilemap);

        // A neighbor counts as filled when any tile is present, whatever its surface.
        if (IsDiagonal)
        {
            tilemapSprite = surfaceTilemapDiagonalSprite;

            // Multiplying by magenta (1,0,1,1) zeroes the green channel, so a white tile shows as
            // magenta.
            if (!AreNeighborsValidForDiagonal(neighbors))
            {
                tileData.color *= Color.magenta; // Colors the diagonals that aren't touching the proper tiles.
            }
        }
        else
        {
            tilemapSprite = surfaceTilemapSprite;
        }

        tileData.sprite = tilemapSprite;
    }

    /// <summary>
    /// Plain tiles use the identity matrix. Diagonal tiles rotate about the Z axis by the angle
    /// chosen from their neighbors, with no translation or scaling.
    /// </summary>
    protected Matrix4x4 GetTransformation(Vector3Int position, ITilemap tilemap)
    {
        if (IsDiagonal)
        {
            CardinalNeighbors neighbors = GetCardinalNeighborsAtPosition(position, tilemap);
            float rotation = GetRotationForNeighbors(neighbors);

            Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, rotation), Vector3.one);

            return m;
        }

        return Matrix4x4.identity;
    }

    /// <summary>
    /// Reads only the four edge-adjacent cells on the same layer; cells touching at a corner are
    /// not consulted.
    /// </summary>
    private CardinalNeighbors GetCardinalNeighborsAtPosition(Vector3Int position, ITilemap tilemap)
    {
        CardinalNeighbors neighbors = new CardinalNeighbors
        {
            North = tilemap.GetTile(position + Vector3Int.up),
            East = tilemap.GetTile(position + Vector3Int.right),
            South = tilemap.GetTile(position + Vector3Int.down),
            West = tilemap.GetTile(position + Vector3Int.left)
        };

        return neighbors;
    }

    /// <summary>
    /// Maps each valid corner to an angle in degrees: North+West 0, North+East -90, South+East
    /// -180, South+West 90. Invalid layouts also get 0, the same as North+West.
    /// </summary>
    private float GetRotationForNeighbors(CardinalNeighbors neighbors)
    {
        if (!AreNeighborsValidForDiagonal(neighbors))
        {
            return 0;
        }

        if (neighbors.North != null)
        {
            if (neighbors.East != null)
            {
                return -90;
            }
            else
            {
                return 0;
            }
        }
        else if (neighbors.South != null)
        {
            if (neighbors.East != null)
            {
                return -180;
            }
            else
            {
                return 90;
            }
        }

        return 0;
    }

    /// <summary>
    /// True only when exactly two neighbors are filled and they form a corner. North+East passes,
    /// while the opposite pairs North+South and East+West fail, as do one, three or four filled
    /// neighbors.
    /// </summary>
    private bool AreNeighborsValidForDiagonal(CardinalNeighbors neighbors)
    {
        int filledNeighbors = 0;

        if (neighbors.North != null)
        {
            filledNeighbors++;
        }

        if (neighbors.East != null)
        {
            filledNeighbors++;
        }

        if (neighbors.South != null)
        {
            filledNeighbors++;
        }

        if (neighbors.West != null)
        {
            filledNeighbors++;
        }

        if (filledNeighbors != 2)
        {
            return false;
        }

        // With two filled and North among them, the other must be East or West, not South. Without
        // North, South must pair with East or West, which rules out East+West.
        if (neighbors.North != null)
        {
            return neighbors.West != null || neighbors.East != null;
        }
        else
        {
            return neighbors.South != null && (neighbors.West != null || neighbors.East != null);
        }
    }

    /// <summary>
    /// Holds the four adjacent tiles, with null where a cell is empty.
    /// </summary>
    private class CardinalNeighbors
    {
        public TileBase North { get; set; }
        public TileBase East { get; set; }
        public TileBase South { get; set; }
        public TileBase West { get; set; }
    }
}
