/*
 * Singleton component that attaches a RoomLoot to every room blueprint and cave blueprint in a
 * grid. Small-chest loot comes from the first per-category entry that matches, or the fallback.
 * Doodad and enemy loot always use the defaults. Beat loot is added when the beats table marks the
 * room, at most once per RoomInfo name across the whole grid. Each updated blueprint is written
 * back at its index.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using System.Collections.Generic;

namespace MelbeTiaGames.Sparklite.WorldGen
{
  public class LootDistributor : Singleton<LootDistributor>
  {
    [SerializeField]
    [Tooltip("The loot to give for a room that isn't specifically assigned.")]
    private LootInfo fallbackSmallChestLoot;

    [SerializeField]
    [Tooltip("The loot to give in small chests for specific categories.")]
    private List<LootPerCategory> smallChestLootPerCategories;

    [SerializeField]
    [Tooltip("The loot to give special doodads, until we are able to calculate them someady.")]
    private LootInfo defaultDoodadLoot;

    [SerializeField]
    [Tooltip("The loot to give for enemies, until we are able to calculate them someady.")]
    private LootInfo defaultEnemyLoot;

    [SerializeField]
    private List<BeatPerBiome> beatsLoots;

    public void DistributeLoot(RoomGridBlueprint gridBlueprint, MetaLootTable metaLoot)
    {
      // The list is shared by rooms and caves. Rooms go in index order with the surface room
      // before its cave, so the earliest one in that order gets a name's beat.
      var roomNamesPreviouslyAssignedBeats = new List<string>();
      for (int i = 0; i < gridBlueprint.NumRooms; i++)
      {
        var room = gridBlueprint.GetBlueprintForRoomByIndex(i);
        room = this.DistributeLootToRoom(room, metaLoot, roomNamesPreviouslyAssignedBeats);
        gridBlueprint.SetRoomBlueprintAtIndex(room, i);

        var caveRoom = gridBlueprint.GetCaveBlueprintForRoomByIndex(i);
        caveRoom = this.DistributeLootToRoom(caveRoom, metaLoot, roomNamesPreviouslyAssignedBeats);
        gridBlueprint.SetCaveRoomBlueprintAtIndex(caveRoom, i);
      }
    }

    private RoomBlueprint DistributeLootToRoom(RoomBlueprint room, MetaLootTable metaLoot, List<string> roomNamesPreviouslyAssignedBeats)
    {
      var roomloot = new RoomLoot();
      // The first entry whose category matches wins, so later duplicates are ignored.
      var lootInfo = this.GetSmallChestLootForCategory(room.RoomInfo.PrimaryCategory);
      roomloot.SmallChestLoot = lootInfo;
      roomloot.DoodadLootFallback = this.defaultDoodadLoot;
      roomloot.EnemySpawnerLootFallback = this.defaultEnemyLoot;

      // A room is assigned a beat only once, even if it appears more than once in the grid
      if (metaLoot.BeatsTable.DoesRoomHaveBeat(room.RoomInfo) && !roomNamesPreviouslyAssignedBeats.Contains(room.RoomInfo.name))
      {
        // This is null when no BeatPerBiome entry lists the room's biome.
        roomloot.BeatInfo = this.GetBeatLootInfoForBiome(room.BiomeID);
        roomloot.BeatID = metaLoot.BeatsTable.GetBeatIDForRoom(room.RoomInfo);
        roomloot.BeatSeed = metaLoot.BeatsTable.GetRoomBeatSeed(room.RoomInfo);
        roomNamesPreviouslyAssignedBeats.Add(room.RoomInfo.name);
      }

      // The loot is set on a new blueprint copied from room, which the caller writes back into the
      // grid.
      var updatedBlueprint = new RoomBlueprint(room);
      updatedBlueprint.Loot = roomloot;
      return updatedBlueprint;
    }

    private LootInfo GetSmallChestLootForCategory(RoomInfo.Category category)
    {
      foreach(var lootPerCategory in this.smallChestLootPerCategories)
      {
        if (lootPerCategory.Category == category)
        {
          return lootPerCategory.Loot;
        }
      }

      return this.fallbackSmallChestLoot;
    }

    private LootInfo GetBeatLootInfoForBiome(BiomeID biome)
    {
      foreach(var beat in this.beatsLoots)
      {
        if (beat.BiomeID == biome)
        {
          return beat.BeatLoot;
        }
      }

      // Returned when no entry matches the biome.
      return null;
    }

    [System.Serializable]
    private class LootPerCategory
    {
      [SerializeField]
      private RoomInfo.Category category;

      [SerializeField]
      private LootInfo loot;

      public RoomInfo.Category Category
      {
        get
        {
          return this.category;
        }

        set
        {
          this.category = value;
        }
      }

      public LootInfo Loot
      {
        get
        {
          return this.loot;
        }

        set
        {
          this.loot = value;
        }
      }
    }

    [System.Serializable]
    private class BeatPerBiome
    {
      [SerializeField]
      private BiomeID biomeID;

      [SerializeField]
      private LootInfo beatLoot;

      public BiomeID BiomeID
      {
        get
        {
          return this.biomeID;
        }
      }

      public LootInfo BeatLoot
      {
        get
        {
          return this.beatLoot;
        }
      }
    }
  }
}
