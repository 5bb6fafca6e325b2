/*
 * Holds an inspector list of room prefabs and registers them with the RoomPrefabLibrary singleton
 * when initialized; the editor helpers add to or clear that list.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomPrefabLibraryShard : RBMonoBehaviour
{
    [SerializeField]
    private List<Room> roomPrefabsToAdd;

    /// <summary>
    /// Creates the list on first access so the members never work on null.
    /// </summary>
    private List<Room> RoomPrefabsToAdd
    {
        get
        {
            if (this.roomPrefabsToAdd == null)
            {
                this.roomPrefabsToAdd = new List<Room>();
            }

            return this.roomPrefabsToAdd;
        }
    }

    protected override void Initialize()
    {
        base.Initialize();
        if (this.RoomPrefabsToAdd.Count > 0)
        {
            RoomPrefabLibrary.Instance.AddRoomRange(this.RoomPrefabsToAdd.ToArray());
        }
    }

    public void ClearAll()
    {
        this.RoomPrefabsToAdd.Clear();
    }

    public void Editor_AddRoomsToShard(params Room[] rooms)
    {
        // A null params array is ignored rather than added.
        if (rooms == null)
        {
            return;
        }

        this.RoomPrefabsToAdd.AddRange(rooms);
    }
}
