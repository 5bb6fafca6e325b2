// Replaces ProCamera2D's ProCamera2DNumericBoundaries (Com.LuisPedroFonseca.ProCamera2D): limits where the camera may look.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// World-space limits for the camera's view, set from the room entered by <see cref="ProCamera2DRooms"/>.
    /// </summary>
    public class ProCamera2DNumericBoundaries : MonoBehaviour
    {
        /// <summary>Whether the limits apply.</summary>
        public bool UseNumericBoundaries;

        /// <summary>The area the view must stay in, if any.</summary>
        internal Rect? Area;

        /// <summary>
        /// Moves a camera centre so a view of <paramref name="viewSize"/> stays inside the area (centred on an
        /// axis where the area is smaller than the view).
        /// </summary>
        internal Vector2 Clamp(Vector2 centre, Vector2 viewSize)
        {
            if (!this.UseNumericBoundaries || !this.Area.HasValue)
            {
                return centre;
            }

            Rect area = this.Area.Value;
            return new Vector2(ClampAxis(centre.x, area.xMin, area.xMax, viewSize.x * 0.5f), ClampAxis(centre.y, area.yMin, area.yMax, viewSize.y * 0.5f));
        }

        private static float ClampAxis(float value, float min, float max, float halfView)
        {
            if (max - min <= halfView * 2f)
            {
                return (min + max) * 0.5f;
            }

            return Mathf.Clamp(value, min + halfView, max - halfView);
        }
    }
}
