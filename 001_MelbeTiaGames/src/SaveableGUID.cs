using System;
using UnityEngine;

/// <summary>
/// A GUID kept as its string, so that saves and serialized assets can refer to an asset by an ID
/// that stays the same across builds. The default value is unset.
/// </summary>
[Serializable]
public struct SaveableGUID : IEquatable<SaveableGUID>
{
    [SerializeField]
    private string value;

    public SaveableGUID(string guid)
    {
        this.value = guid;
    }

    /// <summary>
    /// Gets a value indicating whether a GUID is held.
    /// </summary>
    public bool IsSet
    {
        get { return !string.IsNullOrEmpty(this.value); }
    }

    public static bool operator ==(SaveableGUID a, SaveableGUID b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(SaveableGUID a, SaveableGUID b)
    {
        return !a.Equals(b);
    }

    /// <summary>
    /// Compares the GUIDs' text without regard to case; two unset values are equal.
    /// </summary>
    public bool Equals(SaveableGUID other)
    {
        return string.Equals(this.value ?? string.Empty, other.value ?? string.Empty, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object obj)
    {
        return obj is SaveableGUID && this.Equals((SaveableGUID)obj);
    }

    public override int GetHashCode()
    {
        return StringComparer.OrdinalIgnoreCase.GetHashCode(this.value ?? string.Empty);
    }

    /// <summary>
    /// Gets the GUID's text, empty when unset.
    /// </summary>
    public override string ToString()
    {
        return this.value ?? string.Empty;
    }
}
