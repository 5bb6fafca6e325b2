/*
 * Singleton that holds the serialized list of RoomInfo entries and hands that same list out
 * through AllRooms, next to a serialized fitting-criteria field.
 */
namespace MelbeTiaGames.Sparklite.WorldGen
{
    using System.Collections.Generic;
    using MelbeTiaGames.Tools;
    using UnityEngine;

    public class RoomInfoLibrary : Singleton<RoomInfoLibrary>
    {
        public List<RoomInfo> AllRooms { get { return this.allRooms; } }

        [SerializeField, BackingFieldTooltip]
        private List<RoomInfo> allRooms;

        [SerializeField]
        [Tooltip("Criteria to test to see how many rooms fit")]
        private ZoneRoomFitter.RoomFittingCriteria testCriteria;
    }
}
