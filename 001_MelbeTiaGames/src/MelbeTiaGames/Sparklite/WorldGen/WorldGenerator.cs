/*
 * Builds a world blueprint by running a fixed pipeline of distributors over a 17 by 10 room grid,
 * retrying with new seeds when a stage fails. GenerateBlueprint calls TryGenerateBlueprint up to
 * 10 times, then checks the result with RoomGridBlueprintValidator. If attempts run out or
 * validation fails, it regenerates from one of a few listed seeds with quests skipped and the
 * minigame forced into the foothills. TryGenerateBlueprint passes one seeded Random through every
 * stage in order and returns an error code at the first stage that throws
 * InvalidOperationException.
 */
namespace MelbeTiaGames.Sparklite.WorldGen
{
    using System;
    using System.Collections.Generic;
    using MelbeTiaGames.Tools;
    using UnityEngine;

    public class WorldGenerator
    {
        /// <summary>
        /// Both flags default to false, so a default value runs the full pipeline including quests.
        /// </summary>
        public struct GenerationOptions
        {
            public bool ForceMinigameInFoothills { get; set; }

            public bool SkipQuestRequirements { get; set; }
        }

        /// <summary>
        /// Per-attempt outcome. Blueprint stays null unless ErrorCode is None, while Seed and
        /// FoothillsFillRatio are set before any stage runs.
        /// </summary>
        private class WorldGenerationResults
        {
            public int Seed { get; set; }

            public RoomGridBlueprint Blueprint { get; set; }

            public enum WorldGenerationErrorCode
            {
                None = 0,
                Exits,
                Categories,
                RoomFitting,
                Quests,
            }

            public WorldGenerationErrorCode ErrorCode { get; set; }

            public string ExceptionMessage { get; set; }

            /// <summary>
            /// The ratio of terrain that should be filled in (0-1) that isn't out of bounds
            /// </summary>
            public float FoothillsFillRatio { get; set; }
        }

        private const int UnsetIndex = -1;

        public WorldBlueprint GenerateBlueprint(
            int initialSeed,
            BiomeDistributor biomeDistributor,
            ExitsDistributor exitsDistributor,
            CategoryDistributor categoryDistributor,
            CategoryVariantDistributor categoryVariantDistributor,
            QuestRequirementDistributor questDistributor,
            ZoneRoomFitter zoneRoomFitter,
            LootDistributor lootDistributor,
            MetaLootTable metaLootTable,
            GenerationOptions worldgenOptions)
        {
            Vector2Int worldSize = new Vector2Int(17, 10);
            // Each attempt draws its foothill ratio between 0.16 and 0.2 and its corner shift
            // between 0 and 0.45 from its own seeded Random.
            FloatBounds foothillFillPercent = new FloatBounds(.16f, .2f);
            FloatBounds cornerShiftPercent = new FloatBounds(0f, .45f);

            int numAttempts = 0;
            int maxAttempts = 10;
            WorldGenerationResults results = null;

            // The first attempt uses initialSeed itself. Later seeds come from a Random built from
            // initialSeed, so a given initial seed always retries through the same seed sequence.
            var generator = initialSeed.GetRandomNumberGenerator();
            var currentSeed = initialSeed;
            // Stops at the first attempt whose ErrorCode is None. Exceptions other than
            // InvalidOperationException are not caught and leave this method.
            while ((results == null || results.ErrorCode != WorldGenerationResults.WorldGenerationErrorCode.None) && numAttempts < maxAttempts)
            {
                results = TryGenerateBlueprint(
                    currentSeed,
                    worldSize,
                    foothillFillPercent,
                    cornerShiftPercent,
                    biomeDistributor,
                    exitsDistributor,
                    categoryDistributor,
                    categoryVariantDistributor,
                    questDistributor,
                    zoneRoomFitter,
                    lootDistributor,
                    metaLootTable,
                    worldgenOptions);
                ++numAttempts;

                currentSeed = generator.Next();
            }

            // Validate the blueprint after it's completely generated.
            bool regenerateDefaultWorldByCrashingName = false;
            // Reaching the cap sends generation to the listed seeds; otherwise the last result
            // goes to the validator.
            if (numAttempts >= maxAttempts)
            {
                regenerateDefaultWorldByCrashingName = true;
            }
            else if (results != null)
            {
                // The validator requires each of five biomes to reach floor(ratio * rooms * 0.8).
                // With ratio 0.2 and 170 rooms that is floor(27.2) = 27 foothills rooms, and
                // floor(0.16 * 170 * 0.8) = floor(21.76) = 21 rooms of each other biome.
                var validator = new RoomGridBlueprintValidator(results.FoothillsFillRatio);
                if (!validator.IsBlueprintValid(results.Blueprint))
                {
                    regenerateDefaultWorldByCrashingName = true;
                }
            }

            if (regenerateDefaultWorldByCrashingName)
            {
                var goodBlueprintSeeds = new int[]
                {
                    425233767,
                    21966,
                    // -73274 found no forest foyer on these random helpers, so the fallback gave no world.
                    -73272,
                };

                // The chosen seed is generated once with these options, and its blueprint is what
                // gets returned.
                var fixSeed = goodBlueprintSeeds.GetRandomElement();
                var options = new GenerationOptions()
                {
                    SkipQuestRequirements = true,
                    ForceMinigameInFoothills = true,
                };
                results = TryGenerateBlueprint(
                    fixSeed,
                    worldSize,
                    foothillFillPercent,
                    cornerShiftPercent,
                    biomeDistributor,
                    exitsDistributor,
                    categoryDistributor,
                    categoryVariantDistributor,
                    questDistributor,
                    zoneRoomFitter,
                    lootDistributor,
                    metaLootTable,
                    options);
            }

            // Convert the WorldGenerationResults info to a blueprint and return it
            return new WorldBlueprint(results.Blueprint);
        }

        /// <summary>
        /// Every stage draws from the same Random, so adding or removing a draw in an early stage
        /// changes all later stages and the worlds produced by every seed, including the listed
        /// fallback seeds.
        /// </summary>
        private WorldGenerationResults TryGenerateBlueprint(
            int seed,
            Vector2Int worldSize,
            FloatBounds foothillsFillPercent,
            FloatBounds cornerShiftPercent,
            BiomeDistributor biomeDistributor,
            ExitsDistributor exitsDistributor,
            CategoryDistributor categoryDistributor,
            CategoryVariantDistributor categoryVariantDistributor,
            QuestRequirementDistributor questDistributor,
            ZoneRoomFitter zoneRoomFitter,
            LootDistributor lootDistributor,
            MetaLootTable metaLootTable,
            GenerationOptions worldgenOptions)
        {
            var genResults = new WorldGenerationResults();
            genResults.Seed = seed;
            var generator = seed.GetRandomNumberGenerator();

            // Draw order is the ratio, then the corner shift, then the biome grid's own seed.
            var foothillsFillRatio = foothillsFillPercent.GetRandomValueWithinBounds(generator);
            genResults.FoothillsFillRatio = foothillsFillRatio;
            RoomGridBlueprint exteriorGrid = null;

            var distributor = new BiomeDistributor();
            exteriorGrid = distributor.CreateBiomeGrid(worldSize, foothillsFillRatio, cornerShiftPercent.GetRandomValueWithinBounds(generator), generator.Next());

            try
            {
                // On failure the partly built grid is dropped along with the results, and the next
                // attempt starts from a new grid.
                exitsDistributor.AddExitsToBiomeGrid(ref exteriorGrid, generator);
            }
            catch (InvalidOperationException ex)
            {
                genResults.ErrorCode = WorldGenerationResults.WorldGenerationErrorCode.Exits;
                genResults.ExceptionMessage = ex.Message;

                // This error is recoverable, so return the results and try again.
                return genResults;
            }

            // Distribute the initial categories (Foothill, Cave, etc)
            try
            {
                var categoryDist = new CategoryDistributor();
                categoryDist.AddInitialCategories(exteriorGrid, generator);

                // Distances are computed after the initial categories are placed and before the
                // advanced categories are added.
                exteriorGrid.CalculateDistancesBetweenRooms();

                categoryDist.AddAdvancedCategoriesToRoomGrid(exteriorGrid, worldgenOptions.ForceMinigameInFoothills, generator);
                categoryVariantDistributor.DistributeCategoryVariants(exteriorGrid, generator);
            }
            catch (InvalidOperationException ex)
            {
                genResults.ErrorCode = WorldGenerationResults.WorldGenerationErrorCode.Categories;
                genResults.ExceptionMessage = ex.Message;

                // This error is recoverable, so return the results and try again.
                return genResults;
            }

            // Distribute paths into the grid
            PathDistributor pathDist = new PathDistributor();
            // Path placement has no try block, so any exception from it leaves GenerateBlueprint
            // instead of causing a retry.
            pathDist.AddPathsToBiomeGrid(exteriorGrid, generator);

            // Quest requirements can be skipped as a band-aid for worlds that fail to validate.
            if (!worldgenOptions.SkipQuestRequirements)
            {
                try
                {
                    questDistributor.AddQuestRequirementsToGrid(exteriorGrid, generator);
                }
                catch (InvalidOperationException ex)
                {
                    genResults.ErrorCode = WorldGenerationResults.WorldGenerationErrorCode.Quests;
                    genResults.ExceptionMessage = ex.Message;

                    // This error is recoverable, so return the results and try again.
                    return genResults;
                }
            }

            // Use ZoneFitter to generate RoomGroupings.
            try
            {
                // The grid returned by the fitter replaces exteriorGrid for every later stage.
                exteriorGrid = zoneRoomFitter.FitRoomsToZone(exteriorGrid, generator);
            }
            catch (InvalidOperationException ex)
            {
                // Recoverable error, just return with error set
                genResults.ErrorCode = WorldGenerationResults.WorldGenerationErrorCode.RoomFitting;
                genResults.ExceptionMessage = ex.Message;
                return genResults;
            }

            // Calculate which doors the rooms need to walk through
            var doorDist = new DoorDistributor();
            // Door mappings are computed from the fitted grid, and the returned grid again
            // replaces exteriorGrid.
            exteriorGrid = doorDist.AddDoorMappingsToRoomGrid(exteriorGrid);

            LinkRoomsInZoneBlueprint(exteriorGrid);

            // Add loot to the room blueprints
            if (lootDistributor != null)
            {
                // With no loot distributor supplied, this step is skipped and no loot is placed.
                lootDistributor.DistributeLoot(exteriorGrid, metaLootTable);
            }

            // Set the doodad setup seeds, so that their doodads randomize in same manner
            // regardless of visiting the room
            DistributeDoodadSetupSeeds(exteriorGrid, generator);

            // Set room blueprint heights to fake 3D for mountains
            SetMountainsHeights(exteriorGrid);

            genResults.Blueprint = exteriorGrid;

            genResults.ErrorCode = WorldGenerationResults.WorldGenerationErrorCode.None;
            return genResults;
        }

        private static void LinkRoomsInZoneBlueprint(RoomGridBlueprint exteriorGrid)
        {
            // Collects every link first, then hands the whole list to the grid in one call.
            var roomLinks = new List<RoomGridBlueprint.LinkedIndeces>();
            for (int y = 0; y < exteriorGrid.Dimensions.y; ++y)
            {
                for (int x = 0; x < exteriorGrid.Dimensions.x; ++x)
                {
                    var coordinate = new Vector2Int(x, y);
                    var blueprint = exteriorGrid.GetBlueprintByLocalCoordinate(coordinate);
                    foreach (var requiredNeighbor in blueprint.RoomInfo.RequiredNeighbors)
                    {
                        // Rows are walked y first. Each required neighbor adds one link from this
                        // coordinate to the coordinate plus the neighbor's direction.
                        var neighborCoordinate = coordinate + requiredNeighbor.NeighborDirection;
                        var indeces = new RoomGridBlueprint.LinkedIndeces(coordinate, neighborCoordinate);
                        roomLinks.Add(indeces);
                    }
                }
            }

            exteriorGrid.SetLinkedRoomCoordinates(roomLinks);
        }

        private static void DistributeDoodadSetupSeeds(RoomGridBlueprint roomGrid, System.Random rng)
        {
            for (int i = 0; i < roomGrid.NumRooms; ++i)
            {
                var blueprint = roomGrid.GetBlueprintForRoomByIndex(i);
                // Two draws per room, surface first and then cave, in room-index order. Changing
                // the room count or order shifts every seed after it.
                blueprint.DoodadSetupSeed = rng.Next();
                roomGrid.SetRoomBlueprintAtIndex(blueprint, i);

                var caveBlueprint = roomGrid.GetCaveBlueprintForRoomByIndex(i);
                caveBlueprint.DoodadSetupSeed = rng.Next();
                roomGrid.SetCaveRoomBlueprintAtIndex(caveBlueprint, i);
            }
        }

        // Set heights for room blueprints, which determine the room z position.
        // Doubles as each room takes up two slots vertically in RoomGridBlueprint (1/2 grid coords)
        private static void SetMountainsHeights(RoomGridBlueprint roomGrid)
        {
            var biome = roomGrid.GetRoomGridForBiome(BiomeID.Mountains);
            var worldOrigin = roomGrid.GetWorldOriginForBiomeID(BiomeID.Mountains);
            for (int y = 0; y < biome.Dimensions.y; ++y)
            {
                for (int x = 0; x < biome.Dimensions.x; ++x)
                {
                    var local = new Vector2Int(x, y);
                    var blueprint = biome.GetBlueprintByLocalCoordinate(local);
                    // Only Mountains rooms in the mountain sub-grid change. For local y 3, RoomZ
                    // becomes 6 and the room is written at worldOrigin plus (x, 3).
                    if (blueprint.BiomeID == BiomeID.Mountains)
                    {
                        // Builds a new blueprint from the old one and stores it at the global
                        // coordinate.
                        var updatedBlueprint = new RoomBlueprint(blueprint);
                        updatedBlueprint.RoomZ = (y * 2);
                        var global = worldOrigin + local;
                        roomGrid.SetRoomBlueprintAtCoordinate(updatedBlueprint, global);
                    }
                }
            }
        }
    }
}
