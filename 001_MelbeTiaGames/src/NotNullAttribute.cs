using System;

/// <summary>
/// Marks a serialized reference that must be assigned. The checks in MelbeTiaGames.NotNull find
/// the marked fields with <c>ReflectionUtility.GetFieldsWithAttributeFromType&lt;NotNullAttribute&gt;</c>.
/// Files that import JetBrains.Annotations bind <c>[NotNull]</c> here too (the global namespace is
/// searched before imports), so it is allowed on any target, methods included.
/// </summary>
public class NotNullAttribute : Attribute
{
    /// <summary>
    /// Gets or sets a value indicating whether the check skips prefabs, for references that are
    /// only assigned in a scene.
    /// </summary>
    public bool IgnorePrefab { get; set; }
}
