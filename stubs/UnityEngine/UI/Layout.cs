// Stand-in for the Unity engine's UI layout components: they hold their settings; nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the components laying out their children.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        /// <summary>
        /// Space kept inside the edges.
        /// </summary>
        public RectOffset padding { get; set; } = new RectOffset();
    }

    /// <summary>
    /// Base of the row and column layouts.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Space between the children.
        /// </summary>
        public float spacing { get; set; }
    }

    /// <summary>
    /// Lays its children out in a row.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>
    /// Lays its children out in a grid.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Size of a cell.
        /// </summary>
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// Number of columns or rows the grid is held to.
        /// </summary>
        public int constraintCount { get; set; } = 2;
    }

    /// <summary>
    /// Sizes its RectTransform to its content.
    /// </summary>
    public class ContentSizeFitter : UIBehaviour
    {
    }

    /// <summary>
    /// Rebuilds layouts.
    /// </summary>
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Lays the element out at once; nothing is laid out here.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
