using System;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// HeightMarkupTile that represents a ramp which changes it's height over multiple tiles, as
/// opposed to just a single tile.
/// </summary>
[Serializable]
public class HeightMarkupRampTile : HeightMarkupTile
{
    /// <summary>
    /// Gets the master tile type.
    /// </summary>
    /// <value>The master tile type.</value>
    public override MasterTile MasterTileType
    {
        get
        {
            return MasterTile.Ramp;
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
        // This is basically a placeholder since we can't programmatically
        // look up all 16 ramp stairstep values to produce the appropriate
        // BiomeTileID enum.
        var transform = tilemap.GetTransformMatrix(position);
        var rampTileRotation = transform.rotation.eulerAngles;
        // Unrotated counts as south. Any angle other than 90 or 270, including 180, is reported as
        // north.
        if (transform == Matrix4x4.identity)
        {
            return BiomeTileID.RampSouth;
        }

        if (Mathf.Approximately(rampTileRotation.z, 90f))
        {
            return BiomeTileID.RampEast;
        }

        if (Mathf.Approximately(rampTileRotation.z, 270f))
        {
            return BiomeTileID.RampWest;
        }

        return BiomeTileID.RampNorth;
    }

    /// <summary>
    /// Gets the low height. By convention, ramps use the low height
    /// of the end of the ramp. 
    /// </summary>
    /// <returns>The lower height</returns>
    public override int GetLowHeight(Vector3Int position, Tilemap tilemap)
    {
        // Multiply each low position by the transform matrix to get its position in the ramp.
        var transform = tilemap.GetTransformMatrix(position);

        // Steps along the rotated down direction past all consecutive ramp tiles and reads the
        // height of the first non-ramp cell.
        var transformedDownVector = transform.MultiplyVector(Vector3Int.down);
        var vectorToEnd = GetPositionAtEndOfRampInDirection(tilemap, position, Vector3Int.RoundToInt(transformedDownVector));
        return tilemap.GetClosestDepthClamped(vectorToEnd.GetXY());
    }

    /// <summary>
    /// Gets the high height. By convention, ramps use the high height
    /// of the end of the ramp.
    /// </summary>
    /// <returns>The Heigh height</returns>
    public override int GetHighHeight(Vector3Int position, Tilemap tilemap)
    {
        var transform = tilemap.GetTransformMatrix(position);
        var transformedVector = transform.MultiplyVector(Vector3Int.up);
        var vectorToEnd = GetPositionAtEndOfRampInDirection(tilemap, position, Vector3Int.RoundToInt(transformedVector));
        return tilemap.GetClosestDepthClamped(vectorToEnd.GetXY());
    }

    /// <summary>
    /// Gets the rotation.
    /// </summary>
    /// <returns>The rotation.</returns>
    public override Quaternion GetRotation(Vector3Int position, Tilemap tilemap)
    {
        // Return the rotation from the transform matrix
        return tilemap.GetTransformMatrix(position).rotation;
    }

    /// <summary>
    /// Gets information about the overall size and location within the ramp of this tile.
    /// </summary>
    /// <returns>The ramp info.</returns>
    public RampInfo GetRampInfo(Tilemap tilemap, Vector3Int position)
    {
        var upPosition = this.GetNumRampTilesInDirection(
            tilemap, 
            position, 
            Vector3Int.RoundToInt(tilemap.GetTransformMatrix(position).MultiplyVector(Vector3Int.up)).GetXY()
        );

        var downPosition = this.GetNumRampTilesInDirection(
            tilemap, 
            position, 
            Vector3Int.RoundToInt(tilemap.GetTransformMatrix(position).MultiplyVector(Vector3Int.down)).GetXY()
        );

        // The tile's own cell plus the same-asset ramp tiles on each side. For example, 2 up and 1
        // down gives Size 4 and TileIndex 1.
        var totalSize = upPosition + downPosition + 1;

        return new RampInfo()
        {
            TileIndex = downPosition,
            Size = totalSize,
        };
    }

    /// <summary>
    /// Gets the transformation (scale, rotation, translation Matrix).
    /// </summary>
    /// <returns>The transformation.</returns>
    protected override Matrix4x4 GetTransformation(Vector3Int position, ITilemap tilemap)
    {
        int heightUp, heightRight, heightDown, heightLeft;
        // Uses the ends of the ramp in the four unrotated directions, so a multi-tile ramp rotates
        // as a single piece.
        GetHeightsForNeighbors(tilemap, position, out heightUp, out heightRight, out heightDown, out heightLeft);

        return GetRotationForHeights(heightUp, heightRight, heightDown, heightLeft);
    }

    /// <summary>
    /// Gets the sprite index for heights.
    /// </summary>
    /// <returns>The sprite index for heights.</returns>
    /// <param name="lowHeight">Low height.</param>
    /// <param name="highHeight">High height.</param>
    protected override int GetSpriteIndexForHeights(int lowHeight, int highHeight)
    {
        // Ramps just use a single tile for display purposes, with transforms used
        // to make it look like a ramp
        return 0;
    }

    /// <summary>
    /// Determines whether this instance is placed in a valid position the specified position tilemap.
    /// A valid position is where the tiles on the high sides are higher than the ramp
    /// and the tiles on the low side are lower than it.
    /// </summary>
    /// <returns><c>true</c> if this instance is placed in a valid position the specified position tilemap; otherwise, <c>false</c>.</returns>
    /// <param name="position">Position.</param>
    /// <param name="tilemap">Tilemap.</param>
    protected override bool IsPlacedInValidPosition(Vector3Int position, ITilemap tilemap)
    {
        int heightUp, heightRight, heightDown, heightLeft;
        GetHeightsForNeighbors(tilemap, position, out heightUp, out heightRight, out heightDown, out heightLeft);

        return NeighboringHeightsAreValid(heightUp, heightRight, heightDown, heightLeft);
    }

    private static void GetHeightsForNeighbors(
        ITilemap tilemap, 
        Vector3Int position, 
        out int heightUp, 
        out int heightRight, 
        out int heightDown, 
        out int heightLeft)
    {
        // Start with the walls positioned at the rectangle relative to the ramp tile.
        var upPosition = GetPositionAtEndOfRampInDirection(tilemap, position, Vector3Int.up);
        heightUp = tilemap.GetClosestDepth(upPosition.GetXY());

        var downPosition = GetPositionAtEndOfRampInDirection(tilemap, position, Vector3Int.down);
        heightDown = tilemap.GetClosestDepth(downPosition.GetXY());

        var leftPosition = GetPositionAtEndOfRampInDirection(tilemap, position, Vector3Int.left);
        heightLeft = tilemap.GetClosestDepth(leftPosition.GetXY());

        var rightPosition = GetPositionAtEndOfRampInDirection(tilemap, position, Vector3Int.right);
        heightRight = tilemap.GetClosestDepth(rightPosition.GetXY());
    }

    private static bool NeighboringHeightsAreValid(
        int heightUp, 
        int heightRight, 
        int heightDown, 
        int heightLeft)
    {
        var isValidPlacement = false;
        // Either up and down are level and left and right differ, or up and down differ and left
        // and right are level. This means a slope along exactly one axis.
        if (heightUp == heightDown)
        {
            // Only valid if left and right are a different height
            var leftAndRightAreBothDifferent = heightRight != heightLeft;
            isValidPlacement = leftAndRightAreBothDifferent && heightUp == heightDown;
        }
        else
        {
            // Only valid if left and right are the same
            isValidPlacement = heightLeft == heightRight;
        }

        return isValidPlacement;
    }

    private static Matrix4x4 GetRotationForHeights(
        int heightUp, 
        int heightRight, 
        int heightDown, 
        int heightLeft)
    {
        // A level cell in both axes stays at identity. The higher side sets the direction: right
        // higher gives -90, left higher gives 90, down higher gives -180.
        if (heightUp == heightDown)
        {
            if (heightRight == heightLeft)
            {
                return Matrix4x4.identity;
            }
            else if (heightRight > heightLeft)
            {
                var singleRampRotation = Quaternion.Euler(0, 0, -90);
                return Matrix4x4.TRS(Vector3.zero, singleRampRotation, Vector3.one);
            }
            else
            {
                var singleRampRotation = Quaternion.Euler(0, 0, 90);
                return Matrix4x4.TRS(Vector3.zero, singleRampRotation, Vector3.one);
            }
        }
        else
        {
            if (heightUp > heightDown)
            {
                return Matrix4x4.identity;
            }
            else
            {
                var singleRampRotation = Quaternion.Euler(0, 0, -180);
                return Matrix4x4.TRS(Vector3.zero, singleRampRotation, Vector3.one);
            }
        }
    }

    private static Vector3Int GetPositionAtEndOfRampInDirection(
        Tilemap tilemap, 
        Vector3Int position, 
        Vector3Int direction)
    {
        // Sometimes we are trying to get information for a tile that isn't real.
        if (direction == Vector3Int.zero)
        {
            return position;
        }

        HeightMarkupTile tileInDirection = null;
        var resultPosition = position;
        do
        {
            resultPosition += direction;
            // The cast throws if a non-HeightMarkupTile sits in the path. A null cell ends the
            // walk, so the result is the first non-ramp cell past the ramp.
            tileInDirection = (HeightMarkupTile)tilemap.GetTile(resultPosition);
        } 
        while (tileInDirection != null && tileInDirection.MasterTileType == MasterTile.Ramp);

        return resultPosition;
    }

    private static Vector3Int GetPositionAtEndOfRampInDirection(
        ITilemap iTilemap, 
        Vector3Int position, 
        Vector3Int direction)
    {
        return GetPositionAtEndOfRampInDirection(iTilemap.GetComponent<Tilemap>(), position, direction);
    }

    /// <summary>
    /// Gets the number of ramp tiles in the specified direction. 
    /// </summary>
    /// <returns>The number ramp tiles in the direction.</returns>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="startPosition">Start position.</param>
    /// <param name="direction">Direction.</param>
    private int GetNumRampTilesInDirection(Tilemap tilemap, Vector3Int startPosition, Vector2Int direction)
    {
        // This is a recursive method that terminates when the tile in the direction ISN'T a ramp.
        // Remember that Down is actually Up in the ramp, so sometimes we have to swap the param.
        var testPosition = startPosition + direction.ToVector3Int();
        var ramp = (HeightMarkupTile)tilemap.GetTile(testPosition);

        // Counts only cells holding this same tile asset, so ramps made from other ramp assets are
        // not included. The zero-direction check stops endless recursion.
        if (ramp == null || ramp != this || startPosition == testPosition)
        {
            return 0;
        }

        return this.GetNumRampTilesInDirection(tilemap, testPosition, direction) + 1;
    }

    /// <summary>
    /// Information about the size of the ramp and where this particular ramp tile is located within it.
    /// </summary>
    public class RampInfo
    {
        /// <summary>
        /// Gets or sets the index of the right side of this tile in the ramp, i.e. if this tile
        /// is the first tile in a ramp, the index is 0. If it's the second or third it will be
        /// two and three, respectively.
        /// </summary>
        /// <value>The index of the right side.</value>
        public int TileIndex { get; set; }

        /// <summary>
        /// Gets or sets the size of the entire ramp.
        /// </summary>
        /// <value>The size.</value>
        public int Size { get; set; }
    }
}
