/*
 * Stores a fixed list of heading values and hands them out by index, wrapping so any non-negative
 * index maps into the list; subclasses override Get to compute headings instead.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// ScriptableObject defining a pattern of headings.
/// </summary>
public class HeadingPattern : ScriptableObject
{
    [SerializeField, Tooltip("The headings that define this pattern.")]
    private List<float> headings;

    public static HeadingPattern CreateInstance(string name, params float[] headings)
    {
        var instance = CreateInstance<HeadingPattern>();
        instance.name = name;
        instance.headings = new List<float>(headings);
        return instance;
    }

    public virtual float Get(int index)
    {
        if (this.headings.Count == 0)
        {
            throw new System.IndexOutOfRangeException(string.Format("Trying to access a heading at index [{0}] in HeadingPatter [{1}] but no headings in HeadingPattern found.", index, this));
        }

        // Wrapping repeats the list: with three headings, index 4 returns headings[1].
        var i = index % this.headings.Count;
        return this.headings[i];
    }
}
