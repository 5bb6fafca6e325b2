/*
 * Defines the contract shared by height maps: a height layer per world point, size, layer range,
 * bounds test, invalidation pass and preview texture. InvalidHeightLayer marks positions covered
 * by taller ground. ZCastAtCoordinate is built only on GetHeightLayerAtWorldPoint, so every
 * subclass gets the same vertical cast.
 */
using UnityEngine;

[System.Serializable]
public abstract class HeightMap
{
    /// <summary>
    /// Sentinel height written into covered cells and tested for by exact or approximate
    /// comparison.
    /// </summary>
    public const float InvalidHeightLayer = -5;
    private Vector3 worldOrigin;

    public abstract int Height { get; }

    public abstract int Width { get; }

    public abstract int MaxHeightLayer { get; }

    public abstract int MinHeightLayer { get; }

    public HeightMap(Vector3 worldOrigin)
    {
        this.worldOrigin = worldOrigin;
    }

    public Vector3 WorldOrigin
    {
        get
        {
            return this.worldOrigin;
        }
    }

    private Vector2 WorldOrigin2D
    {
        get
        {
            return this.WorldOrigin;
        }
    }

    public abstract float GetHeightLayerAtWorldPoint(TopDown2DVector point);

    public abstract void RefreshInvalidPositions();

    public abstract bool IsCoordinateInBounds(Vector2 coordinate);

    public abstract Texture2D GenerateTexture();

    /// <summary>
    /// Casts along height from the start point by length and hits when it starts below the ground
    /// or its end reaches the ground. Example: start 3, length -4 and ground 1 hit with fraction (3
    /// - 1) / 4 = 0.5; start 0.5 over ground 1 hits with fraction 0; a miss reports fraction -1.
    /// </summary>
    public HeightMapCastHit ZCastAtCoordinate(TopDown2DVector startGamePoint, float length)
    {
        HeightMapCastHit castValue = default(HeightMapCastHit);

        // Get the heights
        float currentHeight = startGamePoint.GameHeight;
        float heightAtCurrentXY = this.GetHeightLayerAtWorldPoint(startGamePoint);

        float groundedHeightMax = currentHeight + length;

        bool startsInGround = currentHeight < heightAtCurrentXY;
        bool successfullyReachedGround = groundedHeightMax <= heightAtCurrentXY;

        if (startsInGround || successfullyReachedGround)
        {
            castValue.IsHit = true;
            TopDown2DVector position = startGamePoint;
            position.GameHeight = heightAtCurrentXY;
            castValue.Position2D = position;

            // No fraction traveled if we've come into contact with the ground
            // Acutal fraction otherwise
            castValue.Fraction = startsInGround ? 0 : (currentHeight - heightAtCurrentXY) / Mathf.Abs(length);
        }
        else
        {
            castValue.IsHit = false;
            castValue.Fraction = -1;
        }

        return castValue;
    }
}
