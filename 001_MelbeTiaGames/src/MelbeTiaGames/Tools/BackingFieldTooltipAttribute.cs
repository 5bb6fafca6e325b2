namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Shows, as the field's inspector tooltip, the XML summary of the property that the field
    /// backs. Inspector only: it changes nothing at run time.
    /// </summary>
    public class BackingFieldTooltipAttribute : PropertyAttribute
    {
    }
}
