/*
 * Drives the world generation testers and the report component outside the editor and checks what
 * they paint or print. The testers paint into a plain Tilemap with tiles whose names carry a
 * number (a walls value, a biome, or both), so ReadWalls and the name parsing in the exits test
 * turn the painted cells back into numbers. WorldFixture.AssertOneMaze then checks those grids.
 * The Prim's maze test advances frames with RunUntil and watches the label text move through its
 * stages, while the other testers paint everything in one Test call. The report test captures
 * Console output and parses the printed lines.
 */
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.WorldGen;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.World
{
    public class WorldGenTesterTests : EngineTest
    {
        /// <summary>
        /// Reads back the walls painted as tiles named by their value, -1 for an empty cell.
        /// </summary>
        private static int[,] ReadWalls(Tilemap tilemap, Vector2Int size, string prefix = "")
        {
            // Indexed [x, y] like the grids WorldFixture.AssertOneMaze walks, so the result can be
            // passed to it directly.
            var walls = new int[size.x, size.y];
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    TileBase tile = tilemap.GetTile(new Vector3Int(x, y, 0));
                    // The digits after the prefix must form an integer or int.Parse throws; e.g. a
                    // tile named "10" read with the default empty prefix gives 10, and an empty
                    // cell gives -1.
                    walls[x, y] = tile == null ? -1 : int.Parse(tile.name.Substring(prefix.Length));
                }
            }

            return walls;
        }

        [Fact]
        public void PrimsMazeTesterPaintsAMazeStepByStepThenCutsLoops()
        {
            var maze = new GameObject("Maze");
            Tilemap tilemap = maze.AddComponent<Tilemap>();
            // Each walls value from -1 up gets a tile named by its number, so ReadWalls recovers
            // the value from the name; the value -1 takes the name "15".
            var tiles = Enumerable.Range(-1, 16).Where(w => w != 15)
                .Select(w => Serialized.New(typeof(PrimsMazeGeneratorTester), "tiles", "walls", (RoomWalls)w, "tile", WorldFixture.Tile((w < 0 ? 15 : w).ToString())));
            Text label = new GameObject("Label").AddComponent<Text>();
            var tester = maze.AddComponent<PrimsMazeGeneratorTester>().Set("seed", 7).Set("textLabel", label).SetItems("tiles", tiles.ToArray());
            // Fixes the time each EngineLoop frame reports, so with seed 7 the frame counts that
            // RunUntil waits through repeat from run to run.
            EngineLoop.FrameDeltaTime = 0.05f;

            tester.Test();
            Assert.Equal("Prims Maze", label.text);
            // Right after Test only the first step is painted: two cells, each with a wall bit set
            // toward the other.
            Assert.Equal(2, WorldGenTesterTests.ReadWalls(tilemap, new Vector2Int(5, 5)).Cast<int>().Count(w => w > 0));
            // The second argument bounds the wait, so a maze that never reaches the loop stage
            // fails instead of hanging.
            RunUntil(() => label.text == "Cutting Loops", 100);
            // This snapshot is the spanning tree, taken as the label first reads "Cutting Loops".
            int[,] tree = WorldGenTesterTests.ReadWalls(tilemap, new Vector2Int(5, 5));
            RunUntil(() => label.text == "Done", 20);
            int[,] walls = WorldGenTesterTests.ReadWalls(tilemap, new Vector2Int(5, 5));

            // The three corner cells left out of the grid stay empty; the tree has one wall pair fewer
            // than its 22 cells (plus the first loop, cut in the frame the tree is done), the five
            // loops one pair each at most.
            Assert.Equal(new[] { -1, -1, -1 }, new[] { walls[0, 0], walls[1, 0], walls[0, 1] });
            WorldFixture.AssertOneMaze(tree);
            WorldFixture.AssertOneMaze(walls);
            // Counts set direction bits over all walled cells; each passage between two cells
            // counts twice, once from each side.
            int Openings(int[,] grid) => grid.Cast<int>().Where(w => w > 0).Sum(w => RoomWallsUtilities.AllDirections.Count(d => ((RoomWalls)w).IsSet(d)));
            // A tree over 22 cells has 21 passages, so 42 openings; 44 allows for the one loop
            // already cut in that frame.
            Assert.InRange(Openings(tree), 2 * 21, 2 * 22);
            // Cutting loops only adds passages, so the count can't drop below the tree's; 26
            // passages (21 plus five loops) give the upper 52.
            Assert.InRange(Openings(walls), Openings(tree), 2 * 26);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void BiomeDistributorTesterPaintsOneTilePerRoomAndLeavesBiomesWithoutTileEmpty()
        {
            var map = new GameObject("Biomes");
            Tilemap tilemap = map.AddComponent<Tilemap>();
            // Mountains are left out of the tile list, so their rooms stay unpainted and read as
            // "none" below.
            var tiles = new[] { BiomeID.Foothills, BiomeID.Forest, BiomeID.Swamp, BiomeID.Desert }
                .Select(b => Serialized.New(typeof(BiomeDistributorTester), "tiles", "biome", b, "tile", WorldFixture.Tile(b.ToString())));
            // Equal min and max sizes fix the grid at 12x8, 96 rooms; 0.2 of 96 is 19.2, which
            // gives the 19 foothills cells asserted below.
            var tester = map.AddComponent<BiomeDistributorTester>().SetItems("tiles", tiles.ToArray()).Set("seed", 3)
                .Set("minSize", new Vector2Int(12, 8)).Set("maxSize", new Vector2Int(12, 8))
                .Set("foothillsFillPercent", new FloatBounds(0.2f, 0.2f)).Set("cornerShiftPercent", new FloatBounds(0f, 0.45f));

            tester.Test();
            var painted = new Dictionary<string, int>();
            // Scans one cell past each edge so that any tile painted outside the grid fails the
            // assertion.
            for (int x = -1; x <= 12; x++)
            {
                for (int y = -1; y <= 8; y++)
                {
                    TileBase tile = tilemap.GetTile(new Vector3Int(x, y, 0));
                    bool inGrid = x >= 0 && x < 12 && y >= 0 && y < 8;
                    Assert.True(tile == null || inGrid);
                    string name = tile == null ? "none" : tile.name;
                    // Cells outside the grid add 0, so the counts hold only in-grid cells.
                    painted[name] = painted.GetValueOrDefault(name) + (inGrid ? 1 : 0);
                }
            }

            // The foothills grow a fifth of the rooms from the centre; the other biomes fill the rest,
            // the mountains (no tile) too.
            Assert.Equal("Foothills", tilemap.GetTile(new Vector3Int(6, 4, 0)).name);
            Assert.Equal(19, painted["Foothills"]);
            Assert.All(new[] { "Forest", "Swamp", "Desert" }, b => Assert.True(painted.GetValueOrDefault(b) > 0, b));
            Assert.True(painted["none"] > 0, "mountains");

            // A smaller grid repaints from scratch.
            tester.Set("minSize", new Vector2Int(4, 3)).Set("maxSize", new Vector2Int(4, 3)).Test();
            // (6, 4) lies outside the new 4x3 grid, so a null there shows the earlier tiles were
            // cleared.
            Assert.Null(tilemap.GetTile(new Vector3Int(6, 4, 0)));
            Assert.NotNull(tilemap.GetTile(new Vector3Int(2, 1, 0)));
        }

        [Fact]
        public void ExitsDistributorTesterShowsAValidWorldExploredOnTheWorldmap()
        {
            var map = new GameObject("Worldmap");
            Tilemap tilemap = map.AddComponent<Tilemap>();
            // The path tiles are named biome plus walls value by WorldFixture.PathTiles, so each
            // painted name encodes both.
            map.AddComponent<WorldmapTilemap>().Set("foothillsMapTiles", WorldFixture.PathTiles(BiomeID.Foothills))
                .Set("forestMapTiles", WorldFixture.PathTiles(BiomeID.Forest)).Set("swampMapTiles", WorldFixture.PathTiles(BiomeID.Swamp))
                .Set("desertMapTiles", WorldFixture.PathTiles(BiomeID.Desert)).Set("mountainsMapTiles", WorldFixture.PathTiles(BiomeID.Mountains))
                .Set("fogTilemap", new GameObject("Fog").AddComponent<Tilemap>());
            // 17x10 gives the 170 rooms the blueprint below is built from.
            var tester = map.AddComponent<ExitsDistributorTester>().Set("seed", 11)
                .Set("minSize", new Vector2Int(17, 10)).Set("maxSize", new Vector2Int(17, 10))
                .Set("foothillsFillPercent", new FloatBounds(0.16f, 0.2f)).Set("cornerShiftPercent", new FloatBounds(0f, 0.45f));

            tester.Test();

            // Each room shows its biome's tile for its exits, the exits form one maze, and a closed
            // border of the edge rooms' biomes surrounds it.
            var biomes = new int[17, 10];
            var walls = new int[17, 10];
            for (int x = 0; x < 17; x++)
            {
                for (int y = 0; y < 10; y++)
                {
                    string name = tilemap.GetTile(new Vector3Int(x, y, 0)).name;
                    // Splits at the first digit; e.g. "Forest10" gives biome Forest and walls 10.
                    int digits = name.IndexOfAny("0123456789".ToCharArray());
                    biomes[x, y] = (int)System.Enum.Parse<BiomeID>(name.Substring(0, digits));
                    walls[x, y] = int.Parse(name.Substring(digits));
                }
            }

            WorldFixture.AssertOneMaze(walls);
            // Five distinct values means every biome appears: foothills, forest, swamp, desert and
            // mountains.
            Assert.Equal(5, biomes.Cast<int>().Distinct().Count());
            // Rebuilds the grid row by row (i % 17 is x, i / 17 is y) and validates it with the
            // same 0.16 foothills minimum the tester was given.
            Assert.True(new RoomGridBlueprintValidator(0.16f).IsBlueprintValid(new RoomGridBlueprint(
                Enumerable.Range(0, 170).Select(i => new RoomGridBlueprint.RoomCaveBlueprintPair { Room = new RoomBlueprint { BiomeID = (BiomeID)biomes[i % 17, i / 17] } }).ToList(), 17, null)));
            // Border cells carry walls value 0, no exits, in the biome of the nearest corner room.
            Assert.Equal(((BiomeID)biomes[0, 0]) + "0", tilemap.GetTile(new Vector3Int(-1, 0, 0)).name);
            Assert.Equal(((BiomeID)biomes[16, 9]) + "0", tilemap.GetTile(new Vector3Int(17, 10, 0)).name);
            // The ring one cell outside the grid widens the bounds from 17x10 to 19x12, starting
            // at (-1, -1).
            Assert.Equal(new BoundsInt(-1, -1, 0, 19, 12, 1), tilemap.cellBounds);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void WorldGenReporterLogsAveragesAndMaximaOverTheWorldsItGenerates()
        {
            // The reporter sits on the generator's object after the Singletons scene has loaded
            // the managers that world generation needs.
            WorldGenReporter reporter = WorldFixture.Singletons().gameObject.AddComponent<WorldGenReporter>().Set("numWorlds", 3).Set("biomeToAnalyze", BiomeID.Foothills);
            // The report is written to Console, so it is captured here; the finally block restores
            // the console even if the report throws.
            System.IO.TextWriter console = System.Console.Out;
            var log = new System.IO.StringWriter();
            System.Console.SetOut(log);
            try
            {
                reporter.RunReport();
            }
            finally
            {
                System.Console.SetOut(console);
            }

            // Each world has one landing zone and a digsite in each of its five biomes, each digsite a
            // suboptimal fit (its room opens every way); the foothills hold a fifth or so of the 170 rooms,
            // counted per exit layout.
            string[] lines = log.ToString().Split('\n').Select(l => l.Trim()).ToArray();
            Assert.Equal("World gen report: Foothills over 3 worlds", lines[0]);
            Assert.Contains(lines, l => l.StartsWith("Room LandingZone: average 1.00 (") && l.EndsWith(", max 1"));
            Assert.Contains("Room Digsite: average 5.00 (5.00 suboptimal), max 5", lines);
            // Each layout line's average is read between "average " and the next comma; the
            // invariant culture matches the '.' decimal point the report prints.
            var layouts = lines.Where(l => l.StartsWith("Layout ")).Select(l => float.Parse(l.Split("average ")[1].Split(',')[0], System.Globalization.CultureInfo.InvariantCulture)).ToList();
            Assert.Equal(RoomWallsUtilities.Layouts.AllLayouts.Count, layouts.Count);
            // 0.15 to 0.3 of 170 rooms is 25.5 to 51 foothills rooms summed over all layouts.
            Assert.InRange(layouts.Sum(), 0.15f * 170, 0.3f * 170);
        }
    }
}
