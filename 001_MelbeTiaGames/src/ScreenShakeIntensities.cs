using System;
using UnityEngine;

/// <summary>
/// How the screen shakes with a rumble: the largest offset on each axis and how many shakes a
/// second.
/// </summary>
[Serializable]
public struct ScreenShakeIntensities
{
    [SerializeField, Tooltip("Largest offset of the view on each axis.")]
    private Vector2 strength;

    [SerializeField, Tooltip("Shakes per second.")]
    private int vibrato;

    /// <summary>
    /// A shake of <paramref name="strength"/> with <paramref name="vibrato"/> shakes a second.
    /// </summary>
    public ScreenShakeIntensities(Vector2 strength, int vibrato)
    {
        this.strength = strength;
        this.vibrato = vibrato;
    }

    /// <summary>
    /// Largest offset of the view on each axis.
    /// </summary>
    public Vector2 Strength
    {
        get { return this.strength; }
    }

    /// <summary>
    /// Shakes per second.
    /// </summary>
    public int Vibrato
    {
        get { return this.vibrato; }
    }
}
