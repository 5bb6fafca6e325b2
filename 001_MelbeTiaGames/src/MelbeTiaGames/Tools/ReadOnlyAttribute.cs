namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Shows a serialized field in the inspector without letting it be edited. Inspector only.
    /// </summary>
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
