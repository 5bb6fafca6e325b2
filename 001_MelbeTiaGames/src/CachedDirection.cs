using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Simple object to store a direction vector and avoid re-calculating it unnecessarily.
/// </summary>
[System.Serializable]
public class CachedDirection
{
    private Vector2 cachedDirection;

    /// <summary>
    /// NaN never compares approximately equal to anything, so the first call always computes the
    /// direction.
    /// </summary>
    private float lastCalculatedHeading = float.NaN;

    public CachedDirection()
    {
        this.lastCalculatedHeading = float.NaN;
    }

    public Vector2 GetDirectionForHeading(float heading)
    {
        if (!Mathf.Approximately(this.lastCalculatedHeading, heading))
        {
            // Recalculate the direction and cache the heading
            this.cachedDirection = Vector2Utilities.GetDirectionFromHeading(heading);
            this.lastCalculatedHeading = heading;
        }

        return this.cachedDirection;
    }
}
