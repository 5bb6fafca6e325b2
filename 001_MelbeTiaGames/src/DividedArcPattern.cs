using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// ScriptableObject defining a pattern of headings.
/// </summary>
public class DividedArcPattern : HeadingPattern
{
    [SerializeField, Tooltip("The arc size in degrees.")]
    private float arcDegrees;

    [SerializeField, Tooltip("The number of projectiles to divide into the arc.")]
    private int numProjectiles;

    public static DividedArcPattern CreateInstance(string name, float arcInDegrees, int numProjectiles)
    {
        var rad = CreateInstance<DividedArcPattern>();
        rad.name = name;
        rad.numProjectiles = numProjectiles;
        rad.arcDegrees = arcInDegrees;
        return rad;
    }

    /// <summary>
    /// A count of 0 divides by zero. For count 1 the result is always 0. Arc 90 with 3 projectiles
    /// gives -45, 0 and 45.
    /// </summary>
    public override float Get(int index)
    {
        if (this.numProjectiles == 1)
        {
            return 0;
        }

        // The index wraps, so index 4 with 3 projectiles maps to slot 1.
        var i = index % this.numProjectiles;

        // Calculate the heading based on the arc.
        var start = this.arcDegrees / -2;

        // Spread the projectiles evenly from one end of the arc to the other.
        var offset = this.arcDegrees / (this.numProjectiles - 1);

        return start + i * offset;
    }
}
