// Replaces ProCamera2D's ProCamera2DPixelPerfect (Com.LuisPedroFonseca.ProCamera2D): pixel-perfect settings, kept plain.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Pixel-perfect rendering settings; they are held, nothing is rendered.
    /// </summary>
    public class ProCamera2DPixelPerfect : MonoBehaviour
    {
        /// <summary>Zoom factor of the pixel-perfect view.</summary>
        public float Zoom = 1f;

        /// <summary>Size of the view in game pixels.</summary>
        public Vector2 TargetViewportSizeInPixels = new Vector2(80f, 50f);
    }
}
