// Replaces ProCamera2D's ProCamera2DForwardFocus (Com.LuisPedroFonseca.ProCamera2D): a visual look-ahead, kept plain.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Look-ahead in the direction of movement; not simulated.
    /// </summary>
    public class ProCamera2DForwardFocus : MonoBehaviour
    {
        /// <summary>
        /// Forgets the current look-ahead.
        /// </summary>
        public void OnReset()
        {
        }
    }
}
