// Replaces ProCamera2D's ProCamera2DRooms (Com.LuisPedroFonseca.ProCamera2D): the rooms the camera moves between.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// The list of camera rooms. Entering a room turns the numeric boundaries on for that room's rectangle.
    /// </summary>
    public class ProCamera2DRooms : MonoBehaviour
    {
        /// <summary>The rooms, by index.</summary>
        public List<Room> Rooms = new List<Room>();

        /// <summary>Index of the room entered, or -1.</summary>
        internal int CurrentRoomIndex = -1;

        /// <summary>
        /// Adds <paramref name="room"/> at the end of the list.
        /// </summary>
        public void AddRoom(Room room)
        {
            this.Rooms.Add(room);
        }

        /// <summary>
        /// Keeps the camera inside room <paramref name="roomIndex"/>; an index outside the list does nothing.
        /// The transition is not simulated.
        /// </summary>
        public void EnterRoom(int roomIndex, bool useTransition = true, bool triggerEvents = true)
        {
            if (roomIndex < 0 || roomIndex >= this.Rooms.Count)
            {
                return;
            }

            this.CurrentRoomIndex = roomIndex;
            Rect d = this.Rooms[roomIndex].Dimensions;
            ProCamera2DNumericBoundaries boundaries = this.GetBoundaries();
            boundaries.Area = new Rect(d.x - d.width * 0.5f, d.y - d.height * 0.5f, d.width, d.height);
            boundaries.UseNumericBoundaries = true;
        }

        /// <summary>
        /// Leaves the current room, freeing the camera.
        /// </summary>
        public void ExitRoom()
        {
            this.CurrentRoomIndex = -1;
            this.GetBoundaries().Area = null;
        }

        private ProCamera2DNumericBoundaries GetBoundaries()
        {
            ProCamera2DNumericBoundaries boundaries = this.GetComponent<ProCamera2DNumericBoundaries>();
            return boundaries != null ? boundaries : this.gameObject.AddComponent<ProCamera2DNumericBoundaries>();
        }
    }
}
