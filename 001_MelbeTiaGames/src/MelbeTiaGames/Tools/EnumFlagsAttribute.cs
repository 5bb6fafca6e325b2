namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Edits an enum field as a set of flags (a mask field) in the inspector. Inspector only.
    /// </summary>
    public class EnumFlagsAttribute : PropertyAttribute
    {
    }
}
