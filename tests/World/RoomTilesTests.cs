/*
 * Turns a room's markup into tiles. The compiled markup is flattened into a height map and a
 * surface map for the chosen exits and path, and a master tile generator draws both into layered
 * tilemaps with ground, walls, trims and per-surface layers. The same tiles then get collision and
 * seeded decorations. Other tests place a room's heights inside a larger zone with an offset and
 * sample the biome's decoration weights by seed.
 */
using System.Linq;
using MelbeTiaGames.Host;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace MelbeTiaGames.Tests.World
{
    public class RoomTilesTests : EngineTest
    {
        /// <summary>
        /// The tiles of a master tilemap layer as "x,y,z name" in x, y, z order.
        /// </summary>
        private static string[] Tiles(Tilemap tilemap, System.Func<Vector3Int, bool> where = null)
        {
            // Walks every position in the cell bounds, keeps those holding a tile that pass the
            // optional filter, and sorts by x, then y, then z so results compare as fixed arrays.
            // A tile at (4, 3) on layer 1 reads "4,3,1 wallTiles1".
            return tilemap.cellBounds.allPositionsWithin.Where(p => tilemap.GetTile(p) != null && (where == null || where(p)))
                .OrderBy(p => p.x).ThenBy(p => p.y).ThenBy(p => p.z).Select(p => p.x + "," + p.y + "," + p.z + " " + tilemap.GetTile(p).name).ToArray();
        }

        /// <summary>
        /// Sizes the height map from the compiled base layer and flattens it for exits with no
        /// offset. The surface map takes the same size plus the path directions, so exits decide
        /// door heights and path decides which path surfaces appear. A fresh MasterTilemaps is
        /// filled and returned with the heights.
        /// </summary>
        private static (CompiledHeightMarkupMap, MasterTilemaps) Build(CompiledMarkupMapGroup compiled, BiomeInfo biome, RoomWalls exits, RoomWalls path)
        {
            CompiledHeightMarkupMap height = new CompiledHeightMarkupMap(compiled.GetCompiledHeightMarkupForExit(RoomWalls.None).Size);
            compiled.FlattenHeightMarkupForExits(ref height, exits, Vector3Int.zero);
            var surface = new CompiledSurfaceMarkupMap(height.Size);
            compiled.FlattenSurfaceMarkupForExits(ref surface, exits, path, Vector2Int.zero);
            MasterTilemaps master = new GameObject("EnvironmentTiles").AddComponent<MasterTilemaps>();
            new MasterTileGenerator().OutputMasterTilesFromMarkupMaps(ref master, height, surface, biome);
            return (height, master);
        }

        [Fact]
        public void RoomMarkupCompilesIntoHeightsGroundWallsTrimsSurfacesCollisionAndDecorations()
        {
            BiomeInfo biome = WorldFixture.Biome();
            CompiledMarkupMapGroup compiled = CompiledMarkupMapGroup.ExtractFromMarkupMapComponent(WorldFixture.PaintedMarkup());

            // With the north door open the plateau is the only raised ground; closed, its door gap
            // rises too, and the north path is left out when the room's path doesn't go north.
            var (open, openTiles) = RoomTilesTests.Build(compiled, biome, RoomWalls.North, RoomWalls.North);
            var (closed, closedTiles) = RoomTilesTests.Build(compiled, biome, RoomWalls.None, RoomWalls.None);
            // Prints rows from y 7 down to 0, one digit per cell, so the first group is the north
            // row.
            string Heights(CompiledHeightMarkupMap map) => string.Join("/", Enumerable.Range(0, 8).Reverse().Select(y => string.Concat(Enumerable.Range(0, 10).Select(x => map.GetTileDataAtCell(x, y).Height))));
            Assert.Equal("0000000000/0000000000/0002222000/0002222000/0002222000/0000000000/0000000000/0000000000", Heights(open));
            Assert.Equal("0000220000/0000000000/0002222000/0002222000/0002222000/0000000000/0000000000/0000000000", Heights(closed));

            // A ground cell of height h is drawn h rows up on layer h; a rise gets a wall of one tile
            // a layer under its front edge, with trims on its top and bottom.
            Tilemap all = openTiles.GetTilemapLayer(MasterTilemaps.LayerID.AllTiles);
            // Column 4, with y as tile row and z as layer. Plateau cells y 3 to 5 at height 2 are
            // drawn two rows up, at y 5 to 7 on layer 2. The rows below them hold the wall, layer
            // 1 at y 3 and layer 2 at y 4. Hidden cells 6 and 7 draw nothing.
            Assert.Equal(new[] { "4,0,0 groundTiles0", "4,1,0 groundTiles0", "4,2,0 groundTiles0", "4,3,1 wallTiles1", "4,4,2 wallTiles2", "4,5,2 groundTiles2", "4,6,2 groundTiles2", "4,7,2 groundTiles2" }, RoomTilesTests.Tiles(all, p => p.x == 4));
            // With the gap raised, door cell (4, 7) at height 2 is drawn at y 9, with its walls at
            // y 7 and 8. Row 7 then holds both plateau ground on layer 2 and the door's wall on
            // layer 1.
            Assert.Equal(new[] { "4,7,1 wallTiles1", "4,7,2 groundTiles2", "4,8,2 wallTiles2", "4,9,2 groundTiles2" }, RoomTilesTests.Tiles(closedTiles.GetTilemapLayer(MasterTilemaps.LayerID.AllTiles), p => p.x == 4 && p.y >= 7));
            // Both trims span the plateau's front edge, x 3 to 6. The top trim sits on the layer 2
            // wall row, and the bottom trim on the layer 1 wall row.
            Assert.Equal(Enumerable.Range(3, 4).Select(x => x + ",4,2 topTrimTiles2"), RoomTilesTests.Tiles(openTiles.GetTilemapLayer(MasterTilemaps.LayerID.TopTrim)));
            Assert.Equal(Enumerable.Range(3, 4).Select(x => x + ",3,1 bottomTrimTile0"), RoomTilesTests.Tiles(openTiles.GetTilemapLayer(MasterTilemaps.LayerID.BottomTrim)));
            Assert.Equal(new[] { "1,1,0 shallowWaterTiles0", "2,1,0 shallowWaterTiles0" }, RoomTilesTests.Tiles(openTiles.GetSurfaceTilemapLayer(SurfaceID.WaterShallow)));
            Assert.Equal(new[] { "4,6,0 pathTiles0" }, RoomTilesTests.Tiles(openTiles.GetSurfaceTilemapLayer(SurfaceID.Dirt)));
            Assert.Empty(RoomTilesTests.Tiles(closedTiles.GetSurfaceTilemapLayer(SurfaceID.Dirt)));

            // Ground blocks on the terrain layer; surfaces are triggers telling what they are.
            openTiles.AssignBiome(biome);
            openTiles.GenerateCollision();
            Assert.Equal((8, false), (all.gameObject.layer, all.GetComponent<TilemapCollider2D>().isTrigger));
            Tilemap water = openTiles.GetSurfaceTilemapLayer(SurfaceID.WaterShallow);
            Assert.Equal((28, true, SurfaceID.WaterShallow), (water.gameObject.layer, water.GetComponent<CompositeCollider2D>().isTrigger, water.GetComponent<SurfaceOverride>().SurfaceID));

            // Decorations grow only on the tile they are listed for, at most one over the cap, and a
            // seed repeats them.
            string[] Decorate(int seed)
            {
                // Builds a decorator for the seed with a cap of 20 and waits up to 10 frames for
                // it to finish. Each placed child's cell, its position floored over 16, must have
                // groundTiles0 in front. Names plus positions make runs comparable.
                RoomDecorator decorator = RoomDecorator.CreateAndPopulateDecorationContainer(Vector3.zero, seed, openTiles, biome, 20);
                RunUntil(() => decorator.IsDecorationComplete, 10);
                Transform[] placed = decorator.GetComponentsInChildren<Transform>().Where(t => t != decorator.transform).ToArray();
                Assert.All(placed, t => Assert.Equal("groundTiles0", openTiles.GetFrontmostTileAtCoordinate(Vector2Int.FloorToInt((Vector2)t.position / 16f)).name));
                return placed.Select(t => t.name + t.position).ToArray();
            }

            string[] decorations = Decorate(5);
            Assert.InRange(decorations.Length, 2, 21);
            Assert.All(decorations, d => Assert.Matches(@"^(Flower|Rock)\(Clone\)", d));
            // The same seed gives the same names and positions, and seed 6 gives a different set.
            Assert.Equal(decorations, Decorate(5));
            Assert.NotEqual(decorations, Decorate(6));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ZoneFlatteningShiftsAndRaisesARoomAndRefusesOneReachingOutside()
        {
            CompiledMarkupMapGroup compiled = CompiledMarkupMapGroup.ExtractFromMarkupMapComponent(WorldFixture.PaintedMarkup());
            var zone = new CompiledHeightMarkupMap(new Vector2Int(20, 8));
            // The 10x8 room is written 10 cells right with 1 added to every height. Room (0, 0) at
            // 0 becomes (10, 0) at 1, plateau (3, 3) becomes (13, 3) at 3, and (9, 7) becomes (19,
            // 7) at 1. Cells left of the offset stay empty.
            compiled.FlattenHeightMarkupForExits(ref zone, RoomWalls.North, new Vector3Int(10, 0, 1));
            Assert.Equal((1, 3, 1), (zone.GetTileDataAtCell(new Vector2Int(10, 0)).Height, zone.GetTileDataAtCell(new Vector2Int(13, 3)).Height, zone.GetTileDataAtCell(new Vector2Int(19, 7)).Height));
            Assert.True(zone.GetTileDataAtCell(new Vector2Int(9, 0)).IsEmpty);

            var tooSmall = new CompiledHeightMarkupMap(new Vector2Int(15, 8));
            // A room 10 wide placed at x 10 needs 20 columns, so a 15-wide zone makes flattening
            // throw IndexOutOfRangeException rather than clip.
            Assert.Throws<System.IndexOutOfRangeException>(() => compiled.FlattenHeightMarkupForExits(ref tooSmall, RoomWalls.North, new Vector3Int(10, 0, 0)));
        }

        [Fact]
        public void DecorationWeightsPickByWeightRepeatForASeedAndGiveNothingWhenEmpty()
        {
            BiomeInfo biome = WorldFixture.Biome();
            DecorationWeights weights = biome.BiomeDecorations.GetDecorationWeightsForTile(biome.GroundTiles[0]);
            // Seeds 0 to 399 must give Flower 260 to 340 times and Rock every other time, and the
            // first 20 picks must repeat for the same seeds.
            string[] picks = Enumerable.Range(0, 400).Select(seed => weights.GetDecorationForSeed(seed).name).ToArray();
            Assert.InRange(picks.Count(p => p == "Flower"), 260, 340);
            Assert.Equal(400 - picks.Count(p => p == "Flower"), picks.Count(p => p == "Rock"));
            Assert.Equal(picks.Take(20), Enumerable.Range(0, 20).Select(seed => weights.GetDecorationForSeed(seed).name));
            // A ground tile with no entry gets null weights, and empty weights give a null
            // decoration.
            Assert.Null(biome.BiomeDecorations.GetDecorationWeightsForTile(biome.GroundTiles[1]));
            Assert.Null(new DecorationWeights().GetDecorationForSeed(1));
        }
    }
}
