namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Edits an int field as the choice of one physics layer in the inspector. Inspector only.
    /// </summary>
    public class LayerAttribute : PropertyAttribute
    {
    }
}
