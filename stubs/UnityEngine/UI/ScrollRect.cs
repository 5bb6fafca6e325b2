// Stand-in for the Unity engine's ScrollRect: holds its scroll position.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A scrolled view of its content.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// Vertical scroll position: 1 at the top, 0 at the bottom.
        /// </summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
}
