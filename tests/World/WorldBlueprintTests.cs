/*
 * Exercises world generation end to end and in parts. A trigger generates and saves a world for a
 * seed. The tests then read the saved room grid for its size, validity, maze connectivity, biome
 * borders, special rooms, quests, fitted room infos and paired doors, and regenerate from the same
 * seed to compare. Further tests cover the fallback when quests cannot be placed, the room
 * fitter's choice order and its single use of unique rooms, and the validator's refusals. Describe
 * flattens a grid to text with portal ids rebased on the smallest, so two generations compare
 * equal though door ids keep counting.
 */
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.WorldGen;
using MelbeTiaGames.Tools;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.World
{
    public class WorldBlueprintTests : EngineTest
    {
        /// <summary>
        /// The five biomes the per-biome checks loop over. The validator test doubles this list
        /// into ten rooms, two of each.
        /// </summary>
        private static readonly BiomeID[] Biomes = { BiomeID.Foothills, BiomeID.Forest, BiomeID.Swamp, BiomeID.Desert, BiomeID.Mountains };

        [Fact]
        public void GenerateAndSaveWorldSavesAValidWorldAndTheSameOneAgainForItsSeed()
        {
            WorldGeneratorTrigger trigger = WorldFixture.Singletons();
            trigger.GenerateAndSaveWorld(4242);
            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            RoomGridBlueprint grid = save.CurrentWorldBlueprint.WorldGrid;
            Assert.Equal(4242, save.LastWorldSeed);
            Assert.Equal(new Vector2Int(17, 10), grid.Dimensions);
            Assert.True(new RoomGridBlueprintValidator(0.16f).IsBlueprintValid(grid));
            var entries = grid.GetEnumerableEntries();

            // Exits agree on both sides, and every room with exits is in one maze with the landing zone.
            var walls = new int[17, 10];
            foreach (var (cell, pair) in entries)
            {
                walls[cell.x, cell.y] = (int)pair.Room.ExitsForReal;
            }

            WorldFixture.AssertOneMaze(walls);
            // Single also demands exactly one landing zone. It must be in the foothills and have
            // at least one exit.
            Vector2Int landing = entries.Single(e => e.Item2.Room.Category == RoomInfo.Category.LandingZone).Item1;
            Assert.Equal(BiomeID.Foothills, grid.GetBlueprintByLocalCoordinate(landing).BiomeID);
            Assert.True(walls[landing.x, landing.y] > 0);

            // The foothills open into the other biomes on the sides the biome distributor seeds them.
            var sides = new Dictionary<BiomeID, RoomWalls> { { BiomeID.Forest, RoomWalls.West }, { BiomeID.Swamp, RoomWalls.South }, { BiomeID.Desert, RoomWalls.East }, { BiomeID.Mountains, RoomWalls.North } };
            // For each biome, some foothills room must have an exit on the given side whose
            // neighbour, one step in that wall's direction, is in that biome. For example a
            // foothills room with a west exit must border a forest room.
            foreach (var side in sides)
            {
                Assert.Contains(entries, e => e.Item2.Room.BiomeID == BiomeID.Foothills && e.Item2.Room.ExitsForReal.IsSet(side.Value)
                    && grid.GetBlueprintByLocalCoordinate(e.Item1 + RoomWallsUtilities.GetDirectionForWall(side.Value)).BiomeID == side.Key);
            }

            // Every biome has its digsite and shrine; each room got a library room of its category,
            // the quests' rooms the tagged ones, cave holes a room with a cave door; foyers lead to
            // each other and every room has its small chest loot.
            foreach (BiomeID biome in Biomes)
            {
                Assert.True(grid.DoesBiomeContainRoomCateogry(biome, RoomInfo.Category.Digsite), biome + " digsite");
                Assert.True(grid.DoesBiomeContainRoomCateogry(biome, RoomInfo.Category.Shrine), biome + " shrine");
            }

            // A new save forces the minigame into the foothills; mine entrances get furnace layouts of
            // their biome, shrines each their own vault.
            RoomBlueprint minigame = entries.Single(e => e.Item2.Room.Category == RoomInfo.Category.Minigame).Item2.Room;
            Assert.Equal((BiomeID.Foothills, 0), (minigame.BiomeID, minigame.CategoryVariantID));
            var mines = entries.Select(e => e.Item2.Room).Where(r => r.Category == RoomInfo.Category.MineEntrance).ToList();
            Assert.NotEmpty(mines);
            // Every mine entrance's variant must be a furnace layout id of its own biome. Shrine
            // variants must all differ, so no vault repeats.
            Assert.All(mines, r => Assert.Contains(r.CategoryVariantID, save.FurnaceLayouts.GetAllLayoutIDsForBiome(r.BiomeID)));
            var vaults = entries.Where(e => e.Item2.Room.Category == RoomInfo.Category.Shrine).Select(e => e.Item2.Room.CategoryVariantID).ToList();
            Assert.Equal(vaults.Count, vaults.Distinct().Count());

            // Four quests are placed for this seed. Each room and its cave must have a room info
            // whose primary category matches their own.
            Assert.Equal(4, grid.PlacedQuests.Count);
            for (int i = 0; i < grid.NumRooms; i++)
            {
                RoomBlueprint room = grid.GetBlueprintForRoomByIndex(i);
                RoomBlueprint cave = grid.GetCaveBlueprintForRoomByIndex(i);
                Assert.Equal(room.Category, room.RoomInfo.PrimaryCategory);
                Assert.Equal(cave.Category, cave.RoomInfo.PrimaryCategory);
                // Masking the spawn tags with the room info's tags must leave them unchanged, so
                // every tag to spawn is one the room info carries.
                Assert.Equal(room.PointOfInterestTagsToSpawn, room.RoomInfo.POITags & room.PointOfInterestTagsToSpawn);
                Assert.True(!grid.DoesRoomAtIndexRequireCave(i) || room.RoomInfo.HasCaveDoor);
                Assert.Equal("SmallChestLoot", room.Loot.SmallChestLoot.name);
                // An ExitTo room's interior door must target exactly one binding in the world, and
                // that binding must target it back.
                if (room.Category.ToString().StartsWith("ExitTo"))
                {
                    DoorBinding door = room.DoorBindings.InteriorDoor;
                    DoorBinding partner = entries.SelectMany(e => e.Item2.Room.DoorBindings.GetAllBindings()).Single(d => d.PortalID == door.DestinationPortalID);
                    Assert.Equal(door.PortalID, partner.DestinationPortalID);
                }
            }

            foreach (PointOfInterestTags tag in new[] { PointOfInterestTags.JetpackRacer, PointOfInterestTags.JetpackRacerFinishLine, PointOfInterestTags.BioLabEvacuee, PointOfInterestTags.TwinExplorerBoy, PointOfInterestTags.TwinExplorerGirl })
            {
                // Each of these five tags is spawned in exactly one room.
                Assert.Single(entries, e => e.Item2.Room.PointOfInterestTagsToSpawn.IsSet(tag));
            }

            // Generating again from the seed gives the same world; only the door ids go on counting.
            string first = WorldBlueprintTests.Describe(grid);
            trigger.GenerateAndSaveWorld(4242);
            Assert.Equal(first, WorldBlueprintTests.Describe(save.CurrentWorldBlueprint.WorldGrid));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The landing zone is a foothills room with a way out to the north.
        /// </summary>
        [Fact]
        public void LandingZoneOpensToTheNorth()
        {
            WorldFixture.Singletons().GenerateAndSaveWorld(4242);
            RoomGridBlueprint grid = ApplicationManager.Instance.CurrentSaveGameData.CurrentWorldBlueprint.WorldGrid;
            RoomBlueprint landing = grid.GetBlueprintByLocalCoordinate(grid.GetCellForCategoryInBiome(BiomeID.Foothills, RoomInfo.Category.LandingZone));
            Assert.True(landing.ExitsForReal.IsSet(RoomWalls.North));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void QuestsThatFitNoWorldFallBackToAKnownSeedWithoutQuests()
        {
            WorldGeneratorTrigger trigger = WorldFixture.Singletons();
            // With the twin line's intro quest anchored in the caves, generating from seed 0 must
            // save a nonzero seed in -100000 to 99999. The world must have no placed quests and no
            // tags, yet still have its landing zone and minigame.
            QuestRequirementDistributor.Instance.Get<object>("twinQuestLine").Get<Quest>("introQuest").Set("anchorBiome", BiomeID.Caves);
            trigger.GenerateAndSaveWorld(0);
            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            Assert.InRange(save.LastWorldSeed, -100000, 99999);
            Assert.NotEqual(0, save.LastWorldSeed);
            RoomGridBlueprint grid = save.CurrentWorldBlueprint.WorldGrid;
            Assert.Empty(grid.PlacedQuests);
            Assert.All(grid.GetEnumerableEntries(), e => Assert.Equal(PointOfInterestTags.None, e.Item2.Room.PointOfInterestTagsToSpawn));
            Assert.True(grid.DoesBiomeContainRoomCateogry(BiomeID.Foothills, RoomInfo.Category.LandingZone));
            Assert.True(grid.DoesBiomeContainRoomCateogry(BiomeID.Foothills, RoomInfo.Category.Minigame));
        }

        [Fact]
        public void RoomFitterPrefersUnusedThenFewestExtraExitsAndUsesUniqueRoomsOnce()
        {
            RoomInfo wide = WorldFixture.Room("Wide", RoomInfo.Category.Passthrough);
            RoomInfo exact = WorldFixture.Room("Exact", RoomInfo.Category.Passthrough).Set("openings", RoomExits.Layouts.EastWest);
            RoomInfo unique = WorldFixture.Room("Unique", RoomInfo.Category.Event).Set("isUnique", true);
            var library = new GameObject("Library").AddComponent<RoomInfoLibrary>().Set("allRooms", new List<RoomInfo> { wide, exact, unique, WorldFixture.Room("Cave", RoomInfo.Category.Null, BiomeID.Caves) });
            var fitter = new ZoneRoomFitter(library);
            // Builds a one-row grid, one pair per category. Each room is a forest room with east
            // and west exits, paired with a caves blueprint.
            RoomGridBlueprint Row(params RoomInfo.Category[] categories) => new RoomGridBlueprint(categories.Select(c => new RoomGridBlueprint.RoomCaveBlueprintPair
            {
                Room = new RoomBlueprint { BiomeID = BiomeID.Forest, Category = c, ExitsForReal = RoomWalls.East | RoomWalls.West },
                CaveRoom = new RoomBlueprint { BiomeID = BiomeID.Caves },
            }).ToList(), categories.Length, new List<Quest>());

            // Seeded with 1, the first passthrough gets Exact, whose east-west openings match, and
            // the second gets Wide once Exact is used. The event takes Unique, and every cave gets
            // the only caves room.
            RoomGridBlueprint fitted = fitter.FitRoomsToZone(Row(RoomInfo.Category.Passthrough, RoomInfo.Category.Passthrough, RoomInfo.Category.Event), new System.Random(1));
            Assert.Equal(new[] { "Exact", "Wide", "Unique" }, fitted.GetEnumerableEntries().Select(e => e.Item2.Room.RoomInfo.name));
            Assert.All(fitted.GetEnumerableEntries(), e => Assert.Equal("Cave", e.Item2.CaveRoom.RoomInfo.name));
            // Two events need two event rooms while the only one is unique, so fitting throws
            // InvalidOperationException. A null library is refused at construction.
            Assert.Throws<System.InvalidOperationException>(() => fitter.FitRoomsToZone(Row(RoomInfo.Category.Event, RoomInfo.Category.Event), new System.Random(1)));
            Assert.Throws<System.ArgumentNullException>(() => new ZoneRoomFitter(null));
        }

        [Fact]
        public void ValidatorRefusesMissingGridsOutOfBoundsRoomsAndShortBiomes()
        {
            // Builds a grid five wide of plain rooms with the given biomes and no quests.
            RoomGridBlueprint Grid(params BiomeID[] biomes) => new RoomGridBlueprint(biomes.Select(b => new RoomGridBlueprint.RoomCaveBlueprintPair { Room = new RoomBlueprint { BiomeID = b } }).ToList(), 5, new List<Quest>());
            var validator = new RoomGridBlueprintValidator(0.2f);
            BiomeID[] all = WorldBlueprintTests.Biomes.Concat(WorldBlueprintTests.Biomes).ToArray();
            // Two of each biome passes and a null grid fails. Replacing the last room, a mountains
            // one, with an out-of-bounds room fails, and turning both desert rooms into foothills
            // fails.
            Assert.True(validator.IsBlueprintValid(Grid(all)));
            Assert.False(validator.IsBlueprintValid(null));
            Assert.False(validator.IsBlueprintValid(Grid(all.Take(9).Append(BiomeID.OutOfBounds).ToArray())));
            Assert.False(validator.IsBlueprintValid(Grid(all.Select(b => b == BiomeID.Desert ? BiomeID.Foothills : b).ToArray())));
        }

        private static string Describe(RoomGridBlueprint grid)
        {
            // firstDoor is the smallest portal id across rooms and caves. Door subtracts it from
            // the portal id and from positive destinations, and keeps zero or negative
            // destinations as they are. With firstDoor 100, portal 105 to 107 prints as 5>2
            // followed by the zone and variant.
            int firstDoor = grid.GetEnumerableEntries().SelectMany(e => e.Item2.Room.DoorBindings.GetAllBindings().Concat(e.Item2.CaveRoom.DoorBindings.GetAllBindings())).Min(d => d.PortalID);
            string Door(DoorBinding d) => (d.PortalID - firstDoor) + ">" + (d.DestinationPortalID > 0 ? d.DestinationPortalID - firstDoor : d.DestinationPortalID) + d.DestinationZoneID + d.DestinationCategoryVariant;
            // Joins every generated field of a room, including its seeds, Z, variant and doors.
            // Each grid entry then prints as room / cave, one per line.
            string Room(RoomBlueprint r) => string.Join(",", r.BiomeID, r.Category, r.ExitsForReal, r.PrimaryPath, r.RoomInfo.name, r.PointOfInterestTagsToSpawn, r.PointsOfInterestSeed,
                r.DoodadSetupSeed, r.RoomZ, r.CategoryVariantID, string.Join("+", r.DoorBindings.GetAllBindings().Select(Door)));
            return string.Join("\n", grid.GetEnumerableEntries().Select(e => Room(e.Item2.Room) + " / " + Room(e.Item2.CaveRoom)));
        }
    }
}
