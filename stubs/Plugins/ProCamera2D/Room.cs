// Replaces ProCamera2D's Room (Com.LuisPedroFonseca.ProCamera2D): one camera room.
using System;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// A rectangle the camera is kept in while the room is entered.
    /// </summary>
    [Serializable]
    public class Room
    {
        /// <summary>The room's centre (x, y) and size (width, height).</summary>
        public Rect Dimensions;

        /// <summary>Seconds the camera takes to move into the room (not simulated).</summary>
        public float TransitionDuration = 1f;

        /// <summary>Whether the camera zooms to fit the room (not simulated).</summary>
        public bool Zoom;

        /// <summary>Zoom factor used when <see cref="Zoom"/> is set.</summary>
        public float ZoomScale = 1f;
    }
}
