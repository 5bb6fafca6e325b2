/*
 * Stores an enum type by name so it can be serialized and resolves it back with Type.GetType. An
 * empty name means unset, and both lookups then return null.
 */
using System;
using UnityEngine;

[Serializable]
public struct Enumeration
{
    [SerializeField]
    string fullEnumerationName;

    public bool IsSet
    {
        get { return string.IsNullOrEmpty(this.fullEnumerationName) == false; }
    }

    public Type GetEnumerationType()
    {
        if (this.IsSet == false)
        {
            return null;
        }

        return Type.GetType(this.fullEnumerationName);
    }

    public Enum[] GetEntryValues()
    {
        if (this.IsSet == false)
        {
            return null;
        }

        // A name that no longer resolves gives a null type, which Enum.GetValues rejects with an
        // exception.
        Array allValues = Enum.GetValues(this.GetEnumerationType());
        Enum[] enums = new Enum[allValues.Length];
        for (int i = 0; i < allValues.Length; i++)
        {
            enums[i] = (Enum)allValues.GetValue(i);
        }

        return enums;
    }
}
