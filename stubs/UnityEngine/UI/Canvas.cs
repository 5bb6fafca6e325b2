// Stand-in for the Unity engine's Canvas, CanvasGroup and CanvasRenderer: hold their settings; nothing
// is drawn. A CanvasGroup that is not interactable makes the selectables under it unusable.
namespace UnityEngine
{
    /// <summary>
    /// Root of a UI.
    /// </summary>
    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// Camera the UI is drawn for.
        /// </summary>
        public Camera worldCamera { get; set; }
    }

    /// <summary>
    /// Alpha and interaction settings of a UI subtree.
    /// </summary>
    public sealed class CanvasGroup : Behaviour
    {
        /// <summary>
        /// Opacity of the subtree, 0 to 1.
        /// </summary>
        public float alpha { get; set; } = 1f;

        /// <summary>
        /// Whether the selectables of the subtree can be used.
        /// </summary>
        public bool interactable { get; set; } = true;

        /// <summary>
        /// Whether the subtree takes pointer clicks.
        /// </summary>
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>
    /// Draws a UI element's geometry.
    /// </summary>
    public sealed class CanvasRenderer : Component
    {
    }
}
