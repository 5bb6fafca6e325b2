/*
 * Serializes one enum value as a single string made of the type's full name, a '+', and the member
 * name, with implicit conversions to and from System.Enum.
 */
using System;
using UnityEngine;

[Serializable]
public struct EnumerationEntry
{    
    /// <summary>
    /// Converts the EnumerationEntry to its associated enum instance.
    /// </summary>
    /// <param name="enumerationEntry">Enumeration entry.</param>
    public static implicit operator Enum(EnumerationEntry enumerationEntry)
    {
        // The last '+' is used because nested types already contain '+' in their full names.
        // EnemySpawner.Difficulties.Easy is stored as EnemySpawner+Difficulties+Easy and splits
        // into EnemySpawner+Difficulties and Easy.
        int indexOfDelimiter = enumerationEntry.fullEntryName.LastIndexOf('+');
        if (indexOfDelimiter < 0)
        {
            return null;
        }

        string typeName = enumerationEntry.fullEntryName.Substring(0, indexOfDelimiter);

        string enumName = enumerationEntry.fullEntryName.Substring(indexOfDelimiter + 1);

        Type t = Type.GetType(typeName);
        if (t == null)
        {
            throw new InvalidCastException("Could not cast enumerationEntry [" + enumerationEntry.fullEntryName + "] to a valid Type. This is probably because the Enum type no longer exists due to a rename.");
        }

        // Enum.Parse throws if that member name is no longer defined on the type.
        return (Enum)(Enum.Parse(t, enumName));
    }

    /// <summary>
    /// Converts the given enum to its EnumerationEntry struct
    /// </summary>
    /// <param name="systemEnum">System enum.</param>
    public static implicit operator EnumerationEntry(Enum systemEnum)
    {
        string enumName = Enum.GetName(systemEnum.GetType(), systemEnum);
        string fullName = systemEnum.GetType().FullName + "+" + enumName;
        return new EnumerationEntry { fullEntryName = fullName };
    }

    [SerializeField]
    string fullEntryName;
}
