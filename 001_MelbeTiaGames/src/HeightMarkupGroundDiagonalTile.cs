using System;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// HeightMarkupTile that is a ground tile that is rotated to be diagonal.
/// </summary>
[Serializable]
public class HeightMarkupGroundDiagonalTile : HeightMarkupTile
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
            return true;
        }
    }

    /// <summary>
    /// Gets the low height neighbors.
    /// </summary>
    /// <value>The low height neighbors.</value>
    private Vector2Int[] LowHeightNeighbors
    {
        get
        {
            // These unrotated offsets are turned through the tile's transform. With a -90 rotation
            // they point to other sides.
            return new Vector2Int[] 
            {
                Vector2Int.right,
                Vector2Int.down,
            };
        }
    }

    /// <summary>
    /// Gets the high height neighbors.
    /// </summary>
    /// <value>The high height neighbors.</value>
    private Vector2Int[] HighHeightNeighbors
    {
        get
        {
            return new Vector2Int[] 
            {
                Vector2Int.left,
                Vector2Int.up,
            };
        }
    }


    /// <summary>
    /// Gets the biome tile ID.
    /// </summary>
    /// <returns>The biome tile ID.</returns>
    public override BiomeTileID GetBiomeTileID(Vector3Int position, Tilemap tilemap)
    {
        return BiomeTileID.DiagonalGround;
    }

    /// <summary>
    /// Gets the low height neighbor from the neighbors to the East and the South
    /// </summary>
    /// <returns>The lower height</returns>
    public override int GetLowHeight(Vector3Int position, Tilemap tilemap)
    {
        // Multiply each low position by the transform matrix to get its position in the ramp.
        var transform = tilemap.GetTransformMatrix(position);

        // Takes the lower of the two transformed low-side neighbor heights.
        var lowestHeight = int.MaxValue;
        foreach (var neighbor in this.LowHeightNeighbors)
        {
            var vectorToNeighbor = new Vector3(neighbor.x, neighbor.y, 0);
            var transformedVectorToNeighbor = transform.MultiplyVector(vectorToNeighbor);
            var neighborPosition = position + Vector3Int.RoundToInt(transformedVectorToNeighbor);
            lowestHeight = Mathf.Min(tilemap.GetClosestDepthClamped(neighborPosition.GetXY()), lowestHeight);
        }

        return lowestHeight;
    }

    /// <summary>
    /// Gets the high height neighbor from the Tile's neighbors at the North and the West
    /// </summary>
    /// <returns>The higher height</returns>
    public override int GetHighHeight(Vector3Int position, Tilemap tilemap)
    {
        // Multiply each high position by the transform matrix to get its position in the ramp.
        var transform = tilemap.GetTransformMatrix(position);

        // This is also a minimum, so the high height is the lower of the two high-side neighbors.
        var lowestHeight = int.MaxValue;
        foreach (var neighbor in this.HighHeightNeighbors)
        {
            var vectorToNeighbor = new Vector3(neighbor.x, neighbor.y, 0);
            var transformedVectorToNeighbor = transform.MultiplyVector(vectorToNeighbor);
            var neighborPosition = position + Vector3Int.RoundToInt(transformedVectorToNeighbor);
            lowestHeight = Mathf.Min(tilemap.GetClosestDepthClamped(neighborPosition.GetXY()), lowestHeight);
        }

        return lowestHeight;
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
    /// Gets the transformation (scale, rotation, translation Matrix).
    /// </summary>
    /// <returns>The transformation.</returns>
    protected override Matrix4x4 GetTransformation(Vector3Int position, ITilemap tilemap)
    {
        // Get the heights of tiles at each neighbor
        var position2D = position.GetXY();
        var heightUp = tilemap.GetClosestDepth(position2D + Vector2Int.up);
        var heightRight = tilemap.GetClosestDepth(position2D + Vector2Int.right);
        var heightDown = tilemap.GetClosestDepth(position2D + Vector2Int.down);
        var heightLeft = tilemap.GetClosestDepth(position2D + Vector2Int.left);

        // Heights come from the four unrotated neighbors. Only the matching quadrant sets an
        // angle; any other layout stays at 0.
        float rotationAngle = this.GetRotationForHeights(heightUp, heightRight, heightDown, heightLeft);

        return Matrix4x4.TRS(
            Vector3.zero,
            Quaternion.Euler(0, 0, rotationAngle),
            Vector3.one);
    }

    /// <summary>
    /// Determines whether the specified Tile is in a valid position.
    /// A valid position is one where both its low neighbors are lower than it and
    /// its high neighbors are higher
    /// </summary>
    /// <returns><c>true</c> if this instance is placed in a valid position the specified position tilemap; otherwise, <c>false</c>.</returns>
    /// <param name="position">Position.</param>
    /// <param name="tilemap">Tilemap.</param>
    protected override bool IsPlacedInValidPosition(Vector3Int position, ITilemap tilemap)
    {
        // The valid position is where neighbors on the high neighbor are higher than the low neighbors
        // Additionally, neither of the low neighbors can be the same height as the tile
        foreach (var lowNeighbor in this.LowHeightNeighbors)
        {
            // Uses unrotated offsets (right and down), unlike GetLowHeight, which rotates them.
            var neighborLowHeight = this.GetHeightAtRelativeOffset(position, lowNeighbor, tilemap);

            // Prevent the tile from existing on its own height as a low position
            // Fully enclosed tiles should be Ground markups instead
            if (neighborLowHeight == position.z)
            {
                return false;
            }

            foreach (var highHeight in this.HighHeightNeighbors)
            {
                var neighborHighHeight = this.GetHeightAtRelativeOffset(position, highHeight, tilemap);
                // Every high neighbor must be strictly above every low neighbor. For example, low
                // heights 1 and 2 with high heights 3 and 3 pass, but a high height of 2 fails.
                if (neighborHighHeight <= neighborLowHeight)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Gets the sprite index for heights.
    /// </summary>
    /// <returns>The sprite index for heights.</returns>
    /// <param name="lowHeight">Low height.</param>
    /// <param name="highHeight">High height.</param>
    protected override int GetSpriteIndexForHeights(int lowHeight, int highHeight)
    {
        // There are a total of 17 available heights for each side,
        // for a total of 17 ^ 2 sprites. 
        return (highHeight * 17) + lowHeight;
    }

    /// <summary>
    /// Picks the corner whose two sides are both higher. For example, north 5, east 2, west 5 and
    /// south 2 gives 0 degrees. Ties fall through to 0.
    /// </summary>
    private float GetRotationForHeights(int north, int east, int south, int west)
    {
        float rotationAngle = 0;
        if (north > east && west > south)
        {
            rotationAngle = 0;
        }
        else if (east > south && north > west)
        {
            rotationAngle = -90;
        }
        else if (south > west && east > north)
        {
            rotationAngle = -180;
        }
        else if (west > north && south > east)
        {
            rotationAngle = -270;
        }

        return rotationAngle;
    }
}
