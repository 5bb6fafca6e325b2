/*
 * Returns a fresh random heading inside an arc centred on zero on every call, ignoring the index,
 * so the base list of headings is not used.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// ScriptableObject defining a pattern of random headings within an arc.
/// </summary>
public class RandomInArcPattern : HeadingPattern
{
    [SerializeField, Tooltip("The size of the arc in degrees")]
    private float arcDegrees;

    public static RandomInArcPattern CreateInstance(string name, float arcSizeInDegrees)
    {
        var rad = CreateInstance<RandomInArcPattern>();
        rad.name = name;
        rad.arcDegrees = arcSizeInDegrees;
        return rad;
    }

    public override float Get(int index)
    {
        // A 90-degree arc yields values from -45 to 45.
        return Random.Range(this.arcDegrees / -2, this.arcDegrees / 2);
    }
}
