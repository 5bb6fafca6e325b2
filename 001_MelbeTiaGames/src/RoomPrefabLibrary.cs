/*
 * Singleton map from room name to room prefab, filled by library shards and read when a room info
 * needs its prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

public class RoomPrefabLibrary : Singleton<RoomPrefabLibrary>
{
    private Dictionary<string, Room> prefabs;

    protected override void Initialize()
    {
        base.Initialize();

        this.prefabs = new Dictionary<string, Room>();
    }

    public void AddRoomRange(Room[] rooms)
    {
        foreach (var room in rooms)
        {
            this.AddRoom(room);
        }
    }

    public void AddRoom(Room room)
    {
        // Dictionary.Add throws on a duplicate name, and the lookup below throws
        // KeyNotFoundException for an unregistered name.
        this.prefabs.Add(room.name, room);
    }

    public Room FindRoomForRoomInfo(RoomInfo roomInfo)
    {
        this.prefabs.ContainsKey(roomInfo.name);

        return this.prefabs[roomInfo.name];
    }
}
