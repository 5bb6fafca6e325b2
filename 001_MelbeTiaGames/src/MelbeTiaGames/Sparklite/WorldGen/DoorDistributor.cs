/*
 * Gives every room in a room grid, and the cave room paired with it, a set of door bindings with
 * portal IDs and destinations, then builds a new grid from the results. AddDoorMappingsToRoomGrid
 * walks the rooms by index. For each room, CreateDoorMappingsForRoomInBiome picks the doors from
 * the room's category. GenerateBindingsForRoomAndCave then adds linked room–cave door pairs. A
 * second pass joins interior doors that have no destination portal and no zone to a matching
 * interior door in another room. Every portal ID here except the fixed Vault one comes from the
 * static counter nextDoorID, which is shared by all instances and only ever counts up.
 */
using MelbeTiaGames.Tools;
using System.Collections.Generic;

namespace MelbeTiaGames.Sparklite.WorldGen
{
  public class DoorDistributor
  {
    /// <summary>
    /// Each new door takes the current value and then increments it, so counter values start at 1
    /// and are never handed out twice in a process.
    /// </summary>
    private static int nextDoorID = 1;

    /// <summary>
    /// Returns a new RoomGridBlueprint built from room/cave pairs carrying the new bindings, with
    /// only the original width and the placed quests passed along.
    /// </summary>
    public RoomGridBlueprint AddDoorMappingsToRoomGrid(RoomGridBlueprint roomGrid)
    {
      List<RoomGridBlueprint.RoomCaveBlueprintPair> finalizedRooms = new List<RoomGridBlueprint.RoomCaveBlueprintPair>(roomGrid.NumRooms);
      // Rooms are visited in index order, so IDs follow that order. For example, on a fresh
      // counter, room 0 with North and South openings gets IDs 1 and 2.
      for(int i = 0; i < roomGrid.NumRooms; i++)
      {
        var room = roomGrid.GetBlueprintForRoomByIndex(i);
        var caveRoom = roomGrid.GetCaveBlueprintForRoomByIndex(i);
        // Only rooms flagged as having an embedded room pass a link; null means no embedded-room
        // doors are added.
        var embeddedRoomLink = room.RoomInfo.HasEmbeddedRoom ? room.RoomInfo.EmbeddedRoom : null;
        // The cave room's category is passed only so GenerateBindingsForRoomAndCave can check it
        // for Shrine.
        var mappingPair = this.CreateDoorMappingsForRoomInBiome(
          room.BiomeID,
          room.ExitsForReal, 
          room.RoomInfo.PrimaryCategory, 
          caveRoom.RoomInfo.PrimaryCategory, 
          room.CategoryVariantID, 
          roomGrid.DoesRoomAtIndexRequireCave(i),
          embeddedRoomLink);
        room.DoorBindings = mappingPair.RoomDoorBindings;
        caveRoom.DoorBindings = mappingPair.CaveRoomDoorBindings;

        var roomCaveBlueprint = new RoomGridBlueprint.RoomCaveBlueprintPair();
        roomCaveBlueprint.Room = room;
        roomCaveBlueprint.CaveRoom = caveRoom;
        finalizedRooms.Add(roomCaveBlueprint);
      }
      
      // Handle the InteriorDoors that were omitted due to needing the other room context
      for(int i = 0; i < finalizedRooms.Count; i++)
      {
        // This runs as a separate pass because a door's partner may sit at a later index and must
        // already have bindings.
        if (finalizedRooms[i].Room.DoorBindings.HasMappingForRelativeKey(RoomDoorBindings.RelativeKey.InteriorDoor))
        {
          var incompleteInteriorDoor = finalizedRooms[i].Room.DoorBindings.InteriorDoor;
          // Only doors with destination portal 0 and an empty zone are linked here. Of the doors
          // built in this class, only the ExitTo* categories leave both unset.
          if (incompleteInteriorDoor.DestinationPortalID == 0 && string.IsNullOrEmpty(incompleteInteriorDoor.DestinationZoneID))
          {
            // On InteriorDoors regulated by RoomGenerator, we should find another door to tie them together
            DoorBinding bindingToTieTo = null;
            // The first matching room in index order wins, and the search stops there.
            for (int j = 0; j < finalizedRooms.Count; j++)
            {
              if (i != j)
              {
                if (finalizedRooms[j].Room.DoorBindings.HasMappingForRelativeKey(RoomDoorBindings.RelativeKey.InteriorDoor))
                {
                  var possibleInteriorDoor = finalizedRooms[j].Room.DoorBindings.InteriorDoor;
                  // For example, an ExitToForest door in a Desert room asks for BiomeID.Forest and
                  // category ExitToDesert. It therefore pairs with the Forest room whose Category
                  // is ExitToDesert.
                  if (incompleteInteriorDoor.DestinationBiomeID == finalizedRooms[j].Room.BiomeID)
                  {
                    if (incompleteInteriorDoor.DestinationRoomCategory == finalizedRooms[j].Room.Category)
                    {
                      // Found a match!
                      bindingToTieTo = possibleInteriorDoor;
                      break;
                    }
                  }
                }
              }              
            }


            // When nothing matches, the door keeps destination 0 and an empty zone.
            if (bindingToTieTo != null)
            {
              // Each door is set to target the other's PortalID, so the link works in both
              // directions.
              incompleteInteriorDoor.DestinationPortalID = bindingToTieTo.PortalID;
              bindingToTieTo.DestinationPortalID = incompleteInteriorDoor.PortalID;
            }
          }
        }
      }

      return new RoomGridBlueprint(finalizedRooms, roomGrid.Dimensions.x, roomGrid.PlacedQuests);
    }

    /// <summary>
    /// Special categories get a single InteriorDoor with a fresh ID. Passthrough-style categories
    /// get one door per open wall. Super-rooms, HasEmbeddedRoom and any unlisted category get no
    /// doors here. The result is always completed by GenerateBindingsForRoomAndCave.
    /// </summary>
    private DoorDistributor.RoomAndCaveDoorBindingPair CreateDoorMappingsForRoomInBiome(
      BiomeID sourceBiomeID, 
      RoomWalls openings, 
      RoomInfo.Category category, 
      RoomInfo.Category caveHoleCategory, 
      int categoryVariant, 
      bool roomRequiresCave,
      RoomInfo.EmbeddedRoomLink embeddedRoomLink)
    {
      RoomDoorBindings doorBindings = new RoomDoorBindings();
      // Doors with a zone ID lead into a separate zone; the destination portal number is what that
      // zone receives.
      if (category == RoomInfo.Category.LandingZone)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        interiorDoor.DestinationZoneID = "Town";
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.EnterFromTutorial)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        // Unlike the other zone doors, this one targets portal 1 rather than 0.
        interiorDoor.DestinationPortalID = 1;
        interiorDoor.DestinationZoneID = "Tutorial";
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.Digsite)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        // The zone key depends on the room's biome, and any unlisted biome falls back to the
        // foothills digsite.
        string digsiteSceneKey = GetDigsiteSceneKeyForBiomeID(sourceBiomeID);
        interiorDoor.DestinationZoneID = digsiteSceneKey;
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.Minigame)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        interiorDoor.DestinationZoneID = "MiniGame";
        // Minigame, Shrine and MineEntrance doors carry the room's category variant to their
        // destination.
        interiorDoor.DestinationCategoryVariant = categoryVariant;
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.Shrine)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        interiorDoor.DestinationZoneID = "Vault";
        interiorDoor.DestinationCategoryVariant = categoryVariant; // Uses the same CategoryVariant that sets the wall art of the room, ensures cave level is correct
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.MineEntrance)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        interiorDoor.DestinationZoneID = "Mine";
        interiorDoor.DestinationCategoryVariant = categoryVariant;
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.ExitToForest)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        // With portal 0 and an empty zone, this door is left for the linking pass in
        // AddDoorMappingsToRoomGrid. Its target category is the exit that names the source biome,
        // that is, the foyer leading back.
        interiorDoor.DestinationBiomeID = BiomeID.Forest;
        interiorDoor.DestinationRoomCategory = GetDestinationFoyerCategoryForSourceBiome(sourceBiomeID);
        interiorDoor.DestinationZoneID = string.Empty;
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.ExitToSwamp)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        interiorDoor.DestinationBiomeID = BiomeID.Swamp;
        interiorDoor.DestinationRoomCategory = GetDestinationFoyerCategoryForSourceBiome(sourceBiomeID);
        interiorDoor.DestinationZoneID = string.Empty;
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.ExitToFoothills)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        interiorDoor.DestinationBiomeID = BiomeID.Foothills;
        interiorDoor.DestinationRoomCategory = GetDestinationFoyerCategoryForSourceBiome(sourceBiomeID);
        interiorDoor.DestinationZoneID = string.Empty;
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.ExitToDesert)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        interiorDoor.DestinationBiomeID = BiomeID.Desert;
        interiorDoor.DestinationRoomCategory = GetDestinationFoyerCategoryForSourceBiome(sourceBiomeID);
        interiorDoor.DestinationZoneID = string.Empty;
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.ExitToMountains)
      {
        var interiorDoor = new DoorBinding();
        interiorDoor.PortalID = nextDoorID++;
        interiorDoor.DestinationPortalID = 0;
        interiorDoor.DestinationBiomeID = BiomeID.Mountains;
        interiorDoor.DestinationRoomCategory = GetDestinationFoyerCategoryForSourceBiome(sourceBiomeID);
        interiorDoor.DestinationZoneID = string.Empty;
        doorBindings.InteriorDoor = interiorDoor;
      }
      else if (category == RoomInfo.Category.Passthrough ||
        category == RoomInfo.Category.PassthroughHard ||
        category == RoomInfo.Category.Reward ||
        category == RoomInfo.Category.Event ||
        category == RoomInfo.Category.CagedEvacuee)
      {
        // Walls are checked in the fixed order North, East, South, West. Each open wall gets a
        // door with only a PortalID, and its destination stays at its default. For example,
        // North|South openings on counter 10 give North 10 and South 11.
        if (openings.IsSet(RoomWalls.North))
        {
          var northDoor = new DoorBinding();
          northDoor.PortalID = nextDoorID++;
          doorBindings.North = northDoor;
        }

        if (openings.IsSet(RoomWalls.East))
        {
          var eastDoor = new DoorBinding();
          eastDoor.PortalID = nextDoorID++;
          doorBindings.East = eastDoor;
        }

        if (openings.IsSet(RoomWalls.South))
        {
          var southDoor = new DoorBinding();
          southDoor.PortalID = nextDoorID++;
          doorBindings.South = southDoor;
        }

        if (openings.IsSet(RoomWalls.West))
        {
          var westDoor = new DoorBinding();
          westDoor.PortalID = nextDoorID++;
          doorBindings.West = westDoor;
        }
      }
      else if (category == RoomInfo.Category.Super_2x2BL ||
        category == RoomInfo.Category.Super_2x2TL ||
        category == RoomInfo.Category.Super_2x2TR ||
        category == RoomInfo.Category.Super_2x2BR ||
        category == RoomInfo.Category.Super_1x2_N ||
        category == RoomInfo.Category.Super_1x2_S ||
        category == RoomInfo.Category.Super_2x1_L ||
        category == RoomInfo.Category.Super_2x1_R ||
        category == RoomInfo.Category.Super_1x1 ||
        category == RoomInfo.Category.HasEmbeddedRoom)
      {
        // Superrooms use set doorbindings ids, so treat as nothing here
      }

      return GenerateBindingsForRoomAndCave(doorBindings, embeddedRoomLink, caveHoleCategory, roomRequiresCave);
    }

    /// <summary>
    /// Starts the room side from a RoomDoorBindings built from originRoomBinding and builds the
    /// cave side from scratch. It then adds up to three kinds of doors: the cave-hole pair, one
    /// pair per embedded connection, and the Vault door for Shrine caves.
    /// </summary>
    private static RoomAndCaveDoorBindingPair GenerateBindingsForRoomAndCave(
      RoomDoorBindings originRoomBinding,
      RoomInfo.EmbeddedRoomLink embeddedRoomLink,
      RoomInfo.Category caveHoleCategory,
      bool roomRequiresCaveHole)
    {
      var caveRoomBinding = new RoomDoorBindings();
      var roomBinding = new RoomDoorBindings(originRoomBinding);
      if (roomRequiresCaveHole)
      {
        var centerFloorDoor = new DoorBinding();
        // Two consecutive IDs are reserved, and each door points at the other. For example, on
        // counter 20 the floor door gets 20 with destination 21, and the cave ceiling door gets 21
        // with destination 20.
        centerFloorDoor.PortalID = nextDoorID++;
        var accompayingCaveDoorID = nextDoorID++;
        centerFloorDoor.DestinationPortalID = accompayingCaveDoorID;
        roomBinding.CaveHoleEntrance = centerFloorDoor;

        var accompayingCenterCeilingDoor = new DoorBinding();
        accompayingCenterCeilingDoor.PortalID = accompayingCaveDoorID;
        accompayingCenterCeilingDoor.DestinationPortalID = centerFloorDoor.PortalID;
        caveRoomBinding.CeilingEntrance = accompayingCenterCeilingDoor;
      }

      if (embeddedRoomLink != null)
      {
        // Each connection uses two more IDs in the same way. The room door is stored under FromKey
        // and the cave door under ToKey.
        var connections = embeddedRoomLink.GetConnections();
        foreach(var connection in connections)
        {
          var floorDoor = new DoorBinding();
          floorDoor.PortalID = nextDoorID++;
          var embeddedDoorID = nextDoorID++;
          floorDoor.DestinationPortalID = embeddedDoorID;
          roomBinding[connection.FromKey] = floorDoor;

          var accompayingEmbeddedDoor = new DoorBinding();
          accompayingEmbeddedDoor.PortalID = embeddedDoorID;
          accompayingEmbeddedDoor.DestinationPortalID = floorDoor.PortalID;
          caveRoomBinding[connection.ToKey] = accompayingEmbeddedDoor;
        }
      }

      // Vault uses a special door id that teleports the player to one of many shrine rooms
      // We want these to always target the same cave room, or else it may lead to soft-locking
      // the player.
      if (caveHoleCategory == RoomInfo.Category.Shrine)
      {
        var caveShrineEntrance = new DoorBinding();
        // This ID is fixed rather than drawn from nextDoorID, so it does not advance the counter.
        caveShrineEntrance.PortalID = 2;
        caveShrineEntrance.DestinationPortalID = 0;
        caveShrineEntrance.DestinationZoneID = "Vault";
        caveRoomBinding.InteriorDoor = caveShrineEntrance;
      }

      return new RoomAndCaveDoorBindingPair
      {
        RoomDoorBindings = roomBinding,
        CaveRoomDoorBindings = caveRoomBinding,
      };
    }

    /// <summary>
    /// Any biome not listed, including OutOfBounds, gets the foothills digsite key.
    /// </summary>
    private static string GetDigsiteSceneKeyForBiomeID(BiomeID biomeID)
    {
      // Digsite zones don't have standard biome IDs for simplicity
      if (biomeID == BiomeID.Foothills)
      {
        return "DigsiteFoothills";
      }
      else if (biomeID == BiomeID.Forest)
      {
        return "DigsiteForest";
      }
      else if (biomeID == BiomeID.Swamp)
      {
        return "DigsiteSwamp";
      }
      else if (biomeID == BiomeID.Desert)
      {
        return "DigsiteDesert";
      }
      else if (biomeID == BiomeID.Mountains)
      {
        return "DigsiteMountains";
      }
      else
      {
        return "DigsiteFoothills";
      }
    }

    /// <summary>
    /// Maps the biome being left to the ExitTo* category that names it, which is the category the
    /// destination door looks for. Unlisted biomes give ExitToFoothills.
    /// </summary>
    private static RoomInfo.Category GetDestinationFoyerCategoryForSourceBiome(BiomeID biomeID)
    {
      if (biomeID == BiomeID.Foothills)
      {
        return RoomInfo.Category.ExitToFoothills;
      }
      else if (biomeID == BiomeID.Forest)
      {
        return RoomInfo.Category.ExitToForest;
      }
      else if (biomeID == BiomeID.Swamp)
      {
        return RoomInfo.Category.ExitToSwamp;
      }
      else if (biomeID == BiomeID.Desert)
      {
        return RoomInfo.Category.ExitToDesert;
      }
      else if (biomeID == BiomeID.Mountains)
      {
        return RoomInfo.Category.ExitToMountains;
      }
      return RoomInfo.Category.ExitToFoothills;
    }

    /// <summary>
    /// Lets one call return both the room's and the cave's bindings.
    /// </summary>
    private class RoomAndCaveDoorBindingPair
    {
      public RoomDoorBindings RoomDoorBindings { get; set; }

      public RoomDoorBindings CaveRoomDoorBindings { get; set; }
    }
  }
}
