using System;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// HeightMarkupTile that is located at a single height
/// </summary>
[Serializable]
public class HeightMarkupGroundTile : HeightMarkupTile
{
    /// <summary>
    /// Gets the master tile type.
    /// </summary>
    /// <value>The master tile type.</value>
    public override MasterTile MasterTileType
    {
        get
        {
            return MasterTile.Ground;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is diagonal.
    /// </summary>
    /// <value><c>true</c> if this instance is diagonal; otherwise, <c>false</c>.</value>
    public override bool IsDiagonal
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Gets the biome tile ID.
    /// </summary>
    /// <returns>The biome tile ID.</returns>
    public override BiomeTileID GetBiomeTileID(Vector3Int position, Tilemap tilemap)
    {
        return BiomeTileID.Ground;
    }

    /// <summary>
    /// Gets the low height for this tile. <see cref="GetHighHeight"/>
    /// </summary>
    /// <returns>The lower height</returns>
    public override int GetLowHeight(Vector3Int position, Tilemap tilemap)
    {
        // A flat tile has a single height, so low and high are the same.
        return this.GetHighHeight(position, tilemap);
    }

    /// <summary>
    /// Gets the high height that this tile is placed at
    /// </summary>
    /// <returns>The higher height</returns>
    public override int GetHighHeight(Vector3Int position, Tilemap tilemap)
    {
        return	tilemap.GetClosestDepthClamped(position.GetXY());
    }

    /// <summary>
    /// Gets the rotation.
    /// </summary>
    /// <returns>The rotation.</returns>
    public override Quaternion GetRotation(Vector3Int position, Tilemap tilemap)
    {
        return Quaternion.identity;
    }

    /// <summary>
    /// Gets the transformation (scale, rotation, translation Matrix).
    /// </summary>
    /// <returns>The transformation.</returns>
    protected override Matrix4x4 GetTransformation(Vector3Int position, ITilemap tilemap)
    {
        return Matrix4x4.identity;
    }

    /// <summary>
    /// Gets the sprite index for heights.
    /// </summary>
    /// <returns>The sprite index for heights.</returns>
    /// <param name="lowHeight">Low height.</param>
    /// <param name="highHeight">High height.</param>
    protected override int GetSpriteIndexForHeights(int lowHeight, int highHeight)
    {
        // Low and high are equal for ground tiles, so this is just the tile's height as the sprite
        // index.
        return Mathf.Max(lowHeight, highHeight);
    }
}
