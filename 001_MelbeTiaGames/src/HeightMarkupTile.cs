/*
 * Draws a tile whose sprite is picked from an assignable array by the low and high heights that a
 * subclass computes for each cell, and whose rotation or offset matrix also comes from the
 * subclass. When Unity asks for tile data, GetTileData locks in the subclass transform and reads
 * both heights through the ITilemap overloads, which fetch the underlying Tilemap. It then shifts
 * both heights by a fixed amount and asks the subclass for a sprite index. Cells that fail the
 * placement check get the invalid sprite instead, and RefreshTile redraws the surrounding 3x3
 * block so neighbours that depend on this cell update too.
 */
using MelbeTiaGames.Tools;
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
///     Base Branch Tile Class for Custom Height Markup Tiles.
///     Uses Rotation, Offsets, and can Auto Tile between other Tile Assets It references.
/// </summary>
[Serializable]
public abstract class HeightMarkupTile : TileBase
{
    [Serializable]
    public enum MasterTile
    {
        Ground,
        Ramp
    }

    /// <summary>
    /// Available to subclasses; the base class bounds-checks indexes against heightSprites.Length,
    /// not this constant.
    /// </summary>
    protected const int NumHeightSprites = 17;

    [SerializeField] private Sprite[] heightSprites = null;

    [SerializeField] private Sprite invalidSprite = null;

    public abstract MasterTile MasterTileType { get; }
    public abstract bool IsDiagonal { get; }

    public abstract BiomeTileID GetBiomeTileID(Vector3Int position, Tilemap tilemap);
    public abstract int GetLowHeight(Vector3Int position, Tilemap tilemap);
    public abstract int GetHighHeight(Vector3Int position, Tilemap tilemap);
    public abstract Quaternion GetRotation(Vector3Int position, Tilemap tilemap);
    protected abstract int GetSpriteIndexForHeights(int lowHeight, int highHeight);
    protected abstract Matrix4x4 GetTransformation(Vector3Int position, ITilemap tilemap);

    /// <summary>
    /// Replaces both references without copying. GetTileData reads the fields on every call, so new
    /// sprites appear on the next refresh of each cell.
    /// </summary>
    public void SetHeightSprites(Sprite[] sprites, Sprite invalidSprite)
    {
        this.heightSprites = sprites;
        this.invalidSprite = invalidSprite;
    }

    public override void RefreshTile(Vector3Int position, ITilemap tilemap)
    {
        // Covers the eight neighbours and the cell itself, so tiles whose sprite depends on this
        // cell's height redraw. The centre is refreshed once in the loop and again below.
        for (var yd = -1; yd <= 1; yd++)
        {
            for (var xd = -1; xd <= 1; xd++)
            {
                Vector3Int nearbyPosition = new Vector3Int(position.x + xd, position.y + yd, position.z + 0);
                base.RefreshTile(nearbyPosition, tilemap);
            }
        }

        base.RefreshTile(position, tilemap);
    }

    public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
    {
        // LockTransform keeps the matrix from GetTransformation instead of letting the tilemap's
        // own transform setters change it.
        tileData.flags = TileFlags.LockTransform;
        tileData.transform = this.GetTransformation(position, tilemap);

        int lowHeight = this.GetLowHeight(position, tilemap);
        int highHeight = this.GetHighHeight(position, tilemap);
        // Evaluates to 8. For example, heights low -3 and high 2 become 5 and 10 before
        // GetSpriteIndexForHeights sees them.
        int unityHeightToPixels = Mathf.CeilToInt(8f);
        lowHeight += unityHeightToPixels;
        highHeight += unityHeightToPixels;

        // Don't cache the sprite array in case it's swapped or changed at runtime
        if (this.heightSprites != null)
        {
            Sprite sprite = null;
            // The base check always passes, so only subclasses that override
            // IsPlacedInValidPosition can reach the invalidSprite branch.
            if (this.IsPlacedInValidPosition(position, tilemap))
            {
                var index = this.GetSpriteIndexForHeights(lowHeight, highHeight);

                // If the index is either negative or greater than the sprite array's length, default to a null sprite
                if (index >= 0 && index < this.heightSprites.Length)
                {
                    sprite = this.heightSprites[index];
                }
            }
            else
            {
                sprite = this.invalidSprite;
            }

            tileData.sprite = sprite;
        }
    }

    /// <summary>
    /// Bridges the ITilemap passed to GetTileData to the Tilemap-based abstract overloads by taking
    /// the Tilemap component from the same object.
    /// </summary>
    public int GetLowHeight(Vector3Int position, ITilemap iTilemap)
    {
        Tilemap tilemap = iTilemap.GetComponent<Tilemap>();
        return GetLowHeight(position, tilemap);
    }

    public int GetHighHeight(Vector3Int position, ITilemap iTilemap)
    {
        Tilemap tilemap = iTilemap.GetComponent<Tilemap>();
        return GetHighHeight(position, tilemap);
    }

    /// <summary>
    /// Subclasses override this to flag misplaced tiles; this default accepts every position.
    /// </summary>
    protected virtual bool IsPlacedInValidPosition(Vector3Int position, ITilemap tilemap)
    {
        return true;
    }

    /// <summary>
    /// Applies the tile's own transformation to the offset, so the offset follows its rotation.
    /// With a 90-degree rotation about z, offset (1,0) becomes (0,1) and the depth is read one cell
    /// up. The result is rounded to a cell, and GetClosestDepth is asked about that cell's x and y
    /// only.
    /// </summary>
    protected int GetHeightAtRelativeOffset(Vector3Int position, Vector2Int offset, ITilemap tilemap)
    {
        Vector3 offset3 = new Vector3(offset.x, offset.y, 0);
        Matrix4x4 transformation = this.GetTransformation(position, tilemap);
        Vector3 newOffset = transformation.MultiplyVector(offset3);
        Vector3Int newPos = position + Vector3Int.RoundToInt(newOffset);
        return tilemap.GetClosestDepth(newPos.GetXY());
    }
}
