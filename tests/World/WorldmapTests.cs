/*
 * Runs a seeded world through the worldmap. It gives the landing zone and minigame rooms stamp
 * sprites, instantiates the worldmap prefab and feeds it an exploration state of one explored
 * landing zone plus its in-bounds neighbours. It then checks the path, fog and cloud tilemaps, the
 * stamps, and the digsite stickers that appear over frames. Stamps must be set on the room infos
 * before SetWorldBlueprint builds the map.
 */
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.WorldGen;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace MelbeTiaGames.Tests.World
{
    public class WorldmapTests : EngineTest
    {
        [Fact]
        public void WorldmapShowsExploredAndKnownRoomsUnderClearedCloudsWithStampsAndStickers()
        {
            // The sizes asserted below are hard-coded for the world generated from this seed.
            WorldFixture.Singletons().GenerateAndSaveWorld(4242);
            WorldBlueprint world = ApplicationManager.Instance.CurrentSaveGameData.CurrentWorldBlueprint;
            Sprite stamp = WorldFixture.Sprite();
            Sprite hiddenStamp = WorldFixture.Sprite();
            foreach (RoomInfo room in RoomInfoLibrary.Instance.AllRooms.Where(r => r.name == "LandingZone" || r.name == "Minigame"))
            {
                // Both stamps go on every matching room info, so the map's choice between them
                // shows which sprite it picked for each exploration status.
                room.Set("mapStamp", stamp).Set("mapStampHidden", hiddenStamp);
            }

            Worldmap prefab = WorldFixture.WorldmapPrefab();
            Sprite digsite = prefab.Get<Sprite>("digsiteStickerSprite");
            Sprite digsiteDone = prefab.Get<Sprite>("digsiteCompletedStickerSprite");
            Worldmap map = Object.Instantiate(prefab);

            // The hero has explored the landing zone and knows of the rooms around it.
            Vector2Int landing = world.GetCellForCategoryInBiome(BiomeID.Foothills, RoomInfo.Category.LandingZone);
            var exploration = new Worldmap.WorldExploration { { new WorldmapCoordinate(0, landing), RoomExplorationStatus.Explored } };
            // Neighbours outside the grid are dropped, so a landing zone on an edge gets fewer
            // than one known cell per direction.
            Vector2Int[] known = RoomWallsUtilities.GridDirections.Select(d => landing + d).Where(c => world.WorldGrid.IsPointInBounds(c)).ToArray();
            foreach (Vector2Int cell in known)
            {
                exploration.Add(new WorldmapCoordinate(0, cell), RoomExplorationStatus.KnownButUnseen);
            }

            map.SetWorldBlueprint(world, exploration);

            // Every room shows its biome's path for its exits inside a closed border; fog lies on the
            // rooms known but unseen, and the clouds (one cell wider all round) open over both.
            Tilemap paths = map.transform.Find("Paths").GetComponent<Tilemap>();
            // Path bounds start at -1, one cell past the grid on the low side, leaving room for
            // the border; 19 by 12 cells at 24 units each gives 456 by 288.
            Assert.Equal(new BoundsInt(-1, -1, 0, 19, 12, 1), paths.cellBounds);
            Assert.Equal((19 * 24, 12 * 24), (map.Width, map.Height));
            Assert.All(world.WorldGrid.GetEnumerableEntries(), e =>
                Assert.Equal(e.Item2.Room.BiomeID.ToString() + (int)e.Item2.Room.ExitsForReal, paths.GetTile(new Vector3Int(e.Item1.x, e.Item1.y, 0)).name));
            // The tile at path cell 17 on row 0 is named with the biome of grid cell (16, 0) and
            // exit value 0.
            Assert.Equal(world.GetBiomeIDForCell(new Vector2Int(16, 0)) + "0", paths.GetTile(new Vector3Int(17, 0, 0)).name);
            Tilemap fog = map.transform.Find("Fog").GetComponent<Tilemap>();
            // Sorting by x*100+y compares the two cell sets regardless of order; it works while y
            // stays below 100.
            Assert.Equal(known.OrderBy(c => c.x * 100 + c.y), fog.cellBounds.allPositionsWithin.Where(p => fog.GetTile(p) != null).Select(p => new Vector2Int(p.x, p.y)).OrderBy(c => c.x * 100 + c.y));
            Tilemap clouds = map.transform.Find("Clouds").GetComponent<Tilemap>();
            Assert.Equal(new BoundsInt(0, 0, 0, 19, 12, 1), clouds.cellBounds);
            // Clouds cover all 228 cells except the explored landing zone and the known cells.
            Assert.Equal(19 * 12 - 1 - known.Length, clouds.cellBounds.allPositionsWithin.Count(p => clouds.GetTile(p) != null));
            // The expected empty cloud cell is the landing zone's cell shifted by one on each
            // axis.
            Assert.Null(clouds.GetTile(new Vector3Int(landing.x + 1, landing.y + 1, 0)));

            // The landing zone shows its stamp; the minigame, never seen, its hidden one.
            SpriteRenderer[] stamps = paths.GetComponentsInChildren<SpriteRenderer>();
            Assert.Equal(2, stamps.Length);
            Assert.Same(stamp, stamps.Single(s => s.name == "Stamp_LandingZone").sprite);
            Assert.Same(hiddenStamp, stamps.Single(s => s.name == "Stamp_Minigame").sprite);

            // Digsite stickers come in one by one from the easiest biome, at their room's centre; a
            // beaten boss marks its digsite done.
            map.SetAllBiomeStickersShown(RoomInfo.Category.Digsite, true);
            Transform foothills = map.transform.Find("FoothillsDigsite");
            Transform forest = map.transform.Find("ForestDigsite");
            // After 20 frames only the foothills sticker is shown; the forest one needs 10 more.
            EngineLoop.RunFrames(20);
            Assert.True(foothills.gameObject.activeSelf && !forest.gameObject.activeSelf);
            EngineLoop.RunFrames(10);
            Assert.True(forest.gameObject.activeSelf);
            Vector2Int forestDigsite = world.GetCellForCategoryInBiome(BiomeID.Forest, RoomInfo.Category.Digsite);
            Assert.Equal((forestDigsite * 24 + Worldmap.HalfTileSize).ToVector3Int(), Vector3Int.RoundToInt(forest.localPosition));
            // GetWorldmapPositionForRoomCategory lies 24 units further on each axis than the
            // sticker's local position.
            Assert.Equal(map.GetWorldmapPositionForRoomCategory(BiomeID.Forest, RoomInfo.Category.Digsite) - new Vector2Int(24, 24), forestDigsite * 24 + Worldmap.HalfTileSize);
            map.SetDigsiteCompleted(true, BiomeID.Forest);
            Assert.Same(digsiteDone, forest.GetComponent<SpriteRenderer>().sprite);
            map.SetDigsiteCompleted(false, BiomeID.Foothills);
            Assert.Same(digsite, foothills.GetComponent<SpriteRenderer>().sprite);
            // No exception was recorded while the frames ran.
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
