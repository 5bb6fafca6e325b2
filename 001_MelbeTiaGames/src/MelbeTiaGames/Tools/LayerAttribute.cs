namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Draws a layer field with the project's layer names in the inspector. Inspector only.
    /// </summary>
    public class LayerAttribute : PropertyAttribute
    {
    }
}
