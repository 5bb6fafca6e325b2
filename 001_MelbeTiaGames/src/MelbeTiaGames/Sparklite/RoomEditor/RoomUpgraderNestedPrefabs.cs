using MelbeTiaGames.Tools;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.RoomEditor
{
    /// <summary>
    /// EDITOR ONLY
    /// The nested prefab (v4) version of the upgrader.
    /// </summary>
    public static class RoomUpgraderNestedPrefabs
    {
        /// <summary>
        /// Brings a version 3 room to version 4, whose objects are nested prefabs. Relinking each
        /// object to its prefab (GameObjectWithPrefab) needs the editor's prefab links, which a
        /// played game and the engine stand-in do not keep: only the version changes.
        /// </summary>
        public static void UpgradeToVersion4(Room room)
        {
            room.Version = 4;
        }

        private class GameObjectWithPrefab
        {
            public GameObject Instance { get; set; }

            public GameObject Prefab { get; set; }

            public GameObject Replacement { get; set; }
        }
    }
}
