using UnityEngine;

/// <summary>
/// Flat map where every point is at layer 0 and in bounds.
/// </summary>
[System.Serializable]
public class GroundLevelHeightMap : HeightMap
{
    public GroundLevelHeightMap()
        : base(Vector3.zero)
    {
    }

    public override int Height
    {
        get
        {
            // Infinite height and width so everything is in bounds
            return int.MaxValue;
        }
    }

    public override int Width
    {
        get
        {
            // Infinite height and width so everything is in bounds
            return int.MaxValue;
        }
    }

    public override int MaxHeightLayer
    {
        get
        {
            return 0;
        }
    }

    public override int MinHeightLayer
    {
        get
        {
            return 0;
        }
    }

    public override float GetHeightLayerAtWorldPoint(TopDown2DVector point)
    {
        return 0;
    }

    public override void RefreshInvalidPositions()
    {
        // Do nothing for a flat map because there are no invalid positions and the max height is one level
    }

    public override bool IsCoordinateInBounds(Vector2 coordinate)
    {
        return true;
    }

    public override Texture2D GenerateTexture()
    {
        // Use the built-in plain white texture
        return Texture2D.whiteTexture;
    }
}
