using UnityEngine;

/// <summary>
/// Values the whole game shares.
/// </summary>
public static class Consts
{
    /// <summary>
    /// The size of one tile, in world units (pixels).
    /// </summary>
    public static readonly Vector2Int TileSize = new Vector2Int(16, 16);

    /// <summary>
    /// The colour of the chat bubbles of voices heard over the radio.
    /// </summary>
    public static readonly Color RadioChatBubbleColor = new Color(0.55f, 0.85f, 0.6f, 1f);

    /// <summary>
    /// Gets the acceleration of gravity on vertical speeds, which are kept in world Y units per
    /// second (a height of h is drawn h * TopDown2DVector.HeightToWorldY units up); negative, as
    /// it pulls down.
    /// </summary>
    public static float CurrentGravityInYUnits
    {
        get { return -480f; }
    }
}
