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
        /// Does nothing as written; rooms pass through unchanged.
        /// </summary>
        public static void UpgradeToVersion4(Room room)
        {
        }

        private class GameObjectWithPrefab
        {
            public GameObject Instance { get; set; }

            public GameObject Prefab { get; set; }

            public GameObject Replacement { get; set; }
        }
    }
}
