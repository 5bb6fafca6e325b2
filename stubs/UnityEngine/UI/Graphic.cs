// Stand-in for the Unity engine's Graphic and MaskableGraphic: the UI elements that draw, holding their
// colour; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the UI elements that draw.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        /// <summary>
        /// Tint of the element.
        /// </summary>
        public virtual Color color { get; set; } = Color.white;

        /// <summary>
        /// Whether the element receives pointer raycasts.
        /// </summary>
        public bool raycastTarget { get; set; } = true;

        /// <summary>
        /// The element's RectTransform, or null when its object has a plain Transform.
        /// </summary>
        public RectTransform rectTransform
        {
            get { return this.transform as RectTransform; }
        }
    }

    /// <summary>
    /// A drawing UI element that masks can clip.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }
}
