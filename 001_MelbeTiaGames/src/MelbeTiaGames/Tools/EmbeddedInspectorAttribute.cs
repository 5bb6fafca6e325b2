namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Draws the inspector of a referenced ScriptableObject inside the inspector of the field's
    /// owner. Inspector only.
    /// </summary>
    public class EmbeddedInspectorAttribute : PropertyAttribute
    {
        public EmbeddedInspectorAttribute(bool startsExpanded)
        {
            this.StartsExpanded = startsExpanded;
        }

        /// <summary>
        /// Gets a value indicating whether the embedded inspector starts unfolded.
        /// </summary>
        public bool StartsExpanded { get; private set; }
    }
}
