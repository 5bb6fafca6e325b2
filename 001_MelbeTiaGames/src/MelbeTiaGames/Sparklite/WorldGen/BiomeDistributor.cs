/*
 * Builds a rectangular grid of biome IDs and turns it into a room-grid blueprint. CreateBiomeGrid
 * sets every cell to Unset, then FloodFillGrid places nine DrunkenFloodFiller instances on the one
 * shared grid: foothills at the centre, four on the corners, and forest, swamp, desert and
 * mountains on the x = 0, y = 0, x = max and y = max edges. FloodFillGridWithFillers steps them in
 * rounds until each reports Filled. Cells still Unset then become foothills, and
 * ConvertBiomeGridToRoomGrid flattens the grid row by row into room blueprints. Every random
 * choice is drawn from, or seeded by, the one generator built from seed.
 */
using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.WorldGen
{
    public class BiomeDistributor
    {
        /// <summary>
        /// Value every cell starts with; it is passed to the fillers as their target and later
        /// replaced with foothills wherever it remains.
        /// </summary>
        private const int Unset = 1;
        /// <summary>
        /// Passed to FloodFillGrid as the value the four corner fillers write.
        /// </summary>
        private const int OutOfBounds = 1;

        /// <summary>
        /// percentForFoothills is a fraction of all cells, not 0 to 100, since it multiplies the
        /// cell count directly; cornerShiftPercent decides where the four edge seeds sit along
        /// their edges.
        /// </summary>
        public RoomGridBlueprint CreateBiomeGrid(Vector2Int dimensions, float percentForFoothills, float cornerShiftPercent, int seed = 0)
        {
            var rng = Tools.RandomUtilities.GetRandomNumberGenerator(seed);
            var biomeGrid = new int[dimensions.x, dimensions.y];

            // Initialise every cell to Unset before any filler runs.
            for (int x = 0; x < biomeGrid.GetLength(0); x++)
            {
                for (int y = 0; y < biomeGrid.GetLength(1); y++)
                {
                    biomeGrid[x, y] = Unset;
                }
            }

            FloodFillGrid(biomeGrid, Unset, OutOfBounds, percentForFoothills, cornerShiftPercent, rng);

            // Next, turn all cells that are still unset into foothills
            ReplaceAllOccurancesWithReplacement(biomeGrid, Unset, (int)BiomeID.Foothills);

            return ConvertBiomeGridToRoomGrid(biomeGrid);
        }

        private static void FloodFillGrid(int[,] grid, int target, int invalidValue, float percentForFoothills, float cornerShiftPercent, System.Random rng)
        {
            var gridDims = new Vector2Int(grid.GetLength(0), grid.GetLength(1));

            // Kind of hacky for now, but we'll clamp cornerShift so it's always within view of the mountains
            int cornerShift = Mathf.FloorToInt(((float)gridDims.x - 1) * (1.0f - cornerShiftPercent));
            // Example on a 10x8 grid with cornerShiftPercent 0.3: cornerShift = floor(9 * 0.7) = 6
            // and columnShift = floor(7 * 0.3) = 2.
            int columnShift = Mathf.FloorToInt(((float)gridDims.y - 1) * (cornerShiftPercent));
            // The clamps keep both shifts off the first and last index, so on grids at least 3
            // cells each way the edge seeds at indices 1 to 4 never land on a corner; the
            // example's 6 and 2 already lie inside 1..8 and 1..6.
            cornerShift = Mathf.Clamp(cornerShift, 1, gridDims.x - 2);
            columnShift = Mathf.Clamp(columnShift, 1, gridDims.y - 2);

            // Index 0 is the centre, 1 to 4 are the edge seeds and 5 to 8 the corners. The 10x8
            // example gives (5,4), (0,2), (6,0), (9,5), (3,7), then (0,0), (9,0), (9,7), (0,7).
            // Opposite edge seeds mirror each other through the centre, for example (0,2) and
            // (9,5).
            var biomeFillersStartingPoints = new Vector2Int[]
                {
                    new Vector2Int(Mathf.FloorToInt((float)gridDims.x * 0.5f), Mathf.FloorToInt((float)gridDims.y * 0.5f)),
                    new Vector2Int(0, columnShift),
                    new Vector2Int(cornerShift, 0),
                    new Vector2Int(gridDims.x - 1, gridDims.y - columnShift - 1),
                    new Vector2Int(gridDims.x - cornerShift - 1, gridDims.y - 1),
                    new Vector2Int(0, 0),
                    new Vector2Int(gridDims.x - 1, 0),
                    new Vector2Int(gridDims.x - 1, gridDims.y - 1),
                    new Vector2Int(0, gridDims.y - 1),
                };

            // Pick a random number of out-of-bounds fillers and spread them over the four corners
            int numMountainFillers = rng.Next(3, 7);
            int[] fillersPerWall = new int[4];
            // Next's upper bound is exclusive, so the total is 3 to 6, and a corner can get zero;
            // four draws landing on 0, 2, 2 and 3 give counts [1, 0, 2, 1].
            for (int placementIter = 0; placementIter < numMountainFillers; placementIter++)
            {
                int wall = rng.Next(0, fillersPerWall.Length);
                fillersPerWall[wall]++;
            }

            int numCells = gridDims.x * gridDims.y;
            // List order fixes how many rng.Next draws come before each filler's own generator, so
            // reordering it changes every filler's sequence for the same seed. The foothills
            // filler's fifth argument is round(numCells * percentForFoothills), e.g. 80 * 0.25 =
            // 20. The corner fillers take their fillersPerWall counts, and the four biome fillers
            // take -1.
            var biomeFiller = new List<DrunkenFloodFiller>
                {
                    new DrunkenFloodFiller(grid, biomeFillersStartingPoints[0], target, (int)BiomeID.Foothills, Mathf.RoundToInt((float)numCells * percentForFoothills), Tools.RandomUtilities.GetRandomNumberGenerator(rng.Next()), 100),
                    new DrunkenFloodFiller(grid, biomeFillersStartingPoints[5], target, invalidValue, fillersPerWall[0], Tools.RandomUtilities.GetRandomNumberGenerator(rng.Next()), 100),
                    new DrunkenFloodFiller(grid, biomeFillersStartingPoints[6], target, invalidValue, fillersPerWall[1], Tools.RandomUtilities.GetRandomNumberGenerator(rng.Next()), 100),
                    new DrunkenFloodFiller(grid, biomeFillersStartingPoints[7], target, invalidValue, fillersPerWall[2], Tools.RandomUtilities.GetRandomNumberGenerator(rng.Next()), 100),
                    new DrunkenFloodFiller(grid, biomeFillersStartingPoints[8], target, invalidValue, fillersPerWall[3], Tools.RandomUtilities.GetRandomNumberGenerator(rng.Next()), 100),
                    new DrunkenFloodFiller(grid, biomeFillersStartingPoints[1], target, (int)BiomeID.Forest, -1, Tools.RandomUtilities.GetRandomNumberGenerator(rng.Next()), 100),
                    new DrunkenFloodFiller(grid, biomeFillersStartingPoints[2], target, (int)BiomeID.Swamp, -1, Tools.RandomUtilities.GetRandomNumberGenerator(rng.Next()), 100),
                    new DrunkenFloodFiller(grid, biomeFillersStartingPoints[3], target, (int)BiomeID.Desert, -1, Tools.RandomUtilities.GetRandomNumberGenerator(rng.Next()), 100),
                    new DrunkenFloodFiller(grid, biomeFillersStartingPoints[4], target, (int)BiomeID.Mountains, -1, Tools.RandomUtilities.GetRandomNumberGenerator(rng.Next()), 100),
                };

            // The same rng also shuffles the fillers' stepping order.
            FloodFillGridWithFillers(grid, biomeFiller, rng);
        }

        private static void FloodFillGridWithFillers(
            int[,] grid,
            List<DrunkenFloodFiller> fillers,
            System.Random rng)
        {
            // Step every filler until they're done
            var fillerList = new List<DrunkenFloodFiller>(fillers);
            // Copying first leaves the caller's list unchanged while this one is shuffled and
            // drained; the shuffle draws from rng, so the order within each round depends on the
            // seed.
            fillerList.Shuffle(rng);
            // Each pass is one round in which every remaining filler takes a single step, so
            // fillers grow interleaved on the shared grid instead of one running to completion
            // before the next starts.
            while (fillerList.Count > 0)
            {
                for (int i = 0; i < fillerList.Count; i++)
                {
                    fillerList[i].StepDrunkenFloodFill();
                }

                // Finished fillers are gathered first and removed afterwards, because removing
                // from fillerList inside its own foreach would throw InvalidOperationException.
                var completedFillers = new List<DrunkenFloodFiller>(0);
                foreach (var filler in fillerList)
                {
                    if (filler.CurrentState == DrunkenFloodFiller.State.Filled)
                    {
                        completedFillers.Add(filler);
                    }
                }

                foreach (var completedFiller in completedFillers)
                {
                    fillerList.Remove(completedFiller);
                }
            }
        }

        /// <summary>
        /// Scans the whole grid in place and overwrites every cell equal to target; no cell is
        /// added or moved.
        /// </summary>
        private static void ReplaceAllOccurancesWithReplacement(int[,] grid, int target, int replacement)
        {
            for (int i = 0; i < grid.GetLength(0); i++)
            {
                for (int j = 0; j < grid.GetLength(1); j++)
                {
                    if (grid[i, j] == target)
                    {
                        grid[i, j] = replacement;
                    }
                }
            }
        }

        /// <summary>
        /// The outer loop runs over j (y), so cell (i, j) lands at index j * width + i; in a
        /// 10-wide grid, (3, 2) becomes index 23. Each surface room gets the cell's biome plus a
        /// paired cave room of biome Caves. The width passed on is GetLength(0), and the quest list
        /// starts empty.
        /// </summary>
        private static RoomGridBlueprint ConvertBiomeGridToRoomGrid(int[,] biomeGrid)
        {
            var roomBlueprints = new List<RoomGridBlueprint.RoomCaveBlueprintPair>();
            for (int j = 0; j < biomeGrid.GetLength(1); j++)
            {
                for (int i = 0; i < biomeGrid.GetLength(0); i++)
                {
                    var roomBlueprint = new RoomGridBlueprint.RoomCaveBlueprintPair();
                    BiomeID biome = (BiomeID)biomeGrid[i, j];
                    roomBlueprint.Room = new RoomBlueprint { BiomeID = biome };
                    roomBlueprint.CaveRoom = new RoomBlueprint { BiomeID = BiomeID.Caves };
                    roomBlueprints.Add(roomBlueprint);
                }
            }

            return new RoomGridBlueprint(roomBlueprints, biomeGrid.GetLength(0), new List<Quest>());
        }
    }
}
