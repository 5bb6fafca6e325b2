// Replaces Rewired's Mouse (Rewired): the mouse.
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// The mouse; the host or a test sets where it points.
    /// </summary>
    public sealed class Mouse : Controller
    {
        internal Mouse()
            : base(0, ControllerType.Mouse, "Mouse")
        {
        }

        /// <summary>Pointer position in screen pixels.</summary>
        public Vector2 screenPosition { get; set; }
    }
}
