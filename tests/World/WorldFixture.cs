using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.WorldGen;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;

namespace MelbeTiaGames.Tests.World
{
    /// <summary>
    /// The world tests' assets: the host's Singletons scene for world generation, rooms, named
    /// tiles, a biome and a painted room markup.
    /// </summary>
    internal static class WorldFixture
    {
        /// <summary>
        /// Loads the host's "Singletons" scene (save games, application manager, room library, loot
        /// and quest distributors) and returns a world generator trigger as the launcher holds it.
        /// </summary>
        internal static WorldGeneratorTrigger Singletons()
        {
            StartScenes.Register();
            SceneManager.LoadScene("Singletons");
            EngineLoop.RunFrame();
            return WorldFixture.Generator();
        }

        /// <summary>
        /// A world generator trigger as the launcher holds it.
        /// </summary>
        internal static WorldGeneratorTrigger Generator()
        {
            return Objects.Child(null, "WorldGenerator").AddComponent<WorldGeneratorTrigger>()
                .Set("crewCard", Objects.Asset<GenericReward>("CrewCard"));
        }

        /// <summary>
        /// The worldmap prefab: a 24-pixel grid with the path tilemap ("Paths"), its fog, the clouds
        /// and a hidden digsite sticker for each playable biome (e.g. "ForestDigsite").
        /// </summary>
        internal static Worldmap WorldmapPrefab()
        {
            return Objects.Prefab("Worldmap", go =>
            {
                SpriteRenderer Sticker(BiomeID biome)
                {
                    SpriteRenderer sticker = Objects.Add<SpriteRenderer>(go, biome + "Digsite");
                    sticker.gameObject.SetActive(false);
                    return sticker;
                }

                go.AddComponent<Grid>().cellSize = new Vector3(24, 24, 0);
                GameObject paths = Objects.Child(go, "Paths", typeof(Tilemap));
                GameObject fog = Objects.Child(go, "Fog", typeof(Tilemap));
                GameObject clouds = Objects.Child(go, "Clouds", typeof(Tilemap));
                go.AddComponent<Worldmap>()
                    .Set("worldmapTilemap", paths.AddComponent<WorldmapTilemap>().Set("fogTilemap", fog.GetComponent<Tilemap>()).Set("fogTile", WorldFixture.Tile("Fog"))
                        .Set("foothillsMapTiles", WorldFixture.PathTiles(BiomeID.Foothills)).Set("forestMapTiles", WorldFixture.PathTiles(BiomeID.Forest))
                        .Set("swampMapTiles", WorldFixture.PathTiles(BiomeID.Swamp)).Set("desertMapTiles", WorldFixture.PathTiles(BiomeID.Desert))
                        .Set("mountainsMapTiles", WorldFixture.PathTiles(BiomeID.Mountains)))
                    .Set("cloudTilemap", clouds.AddComponent<WorldmapClouds>().Set("cloudTile", WorldFixture.Tile("Cloud")))
                    .Set("digsiteStickerSprite", WorldFixture.Sprite()).Set("digsiteCompletedStickerSprite", WorldFixture.Sprite())
                    .SetItems("stickerWidgets", BiomeIDUtilities.PlayableBiomes.Select(b => Serialized.New(typeof(Worldmap), "stickerWidgets",
                        "biome", b, "category", RoomInfo.Category.Digsite, "spriteRenderer", Sticker(b))).ToArray());
            }).GetComponent<Worldmap>();
        }

        /// <summary>
        /// Asserts that open walls meet open walls and that every cell with walls joins one maze.
        /// </summary>
        internal static void AssertOneMaze(int[,] walls)
        {
            var cells = new List<Vector2Int>();
            for (int x = 0; x < walls.GetLength(0); x++)
            {
                for (int y = 0; y < walls.GetLength(1); y++)
                {
                    if (walls[x, y] > 0)
                    {
                        cells.Add(new Vector2Int(x, y));
                    }
                }
            }

            var reached = new HashSet<Vector2Int> { cells[0] };
            var open = new Queue<Vector2Int>(reached);
            while (open.Count > 0)
            {
                Vector2Int cell = open.Dequeue();
                foreach (RoomWalls wall in RoomWallsUtilities.AllDirections.Where(w => ((RoomWalls)walls[cell.x, cell.y]).IsSet(w)))
                {
                    Vector2Int next = cell + RoomWallsUtilities.GetDirectionForWall(wall);
                    Assert.True(walls.PointIsInBounds(next) && walls[next.x, next.y] > 0 && ((RoomWalls)walls[next.x, next.y]).IsSet(wall.GetOpposite()), cell + " " + wall);
                    if (reached.Add(next))
                    {
                        open.Enqueue(next);
                    }
                }
            }

            Assert.Equal(cells.Count, reached.Count);
        }

        internal static RoomInfo Room(string name, RoomInfo.Category category, BiomeID biomes = BiomeID.Forest)
        {
            return Objects.Asset<RoomInfo>(name).Set("primaryCategory", category).Set("allowedBiomes", biomes).Set("openings", RoomExits.Layouts.Any);
        }

        /// <summary>
        /// A tile asset; its name tells what was painted.
        /// </summary>
        internal static TileBase Tile(string name)
        {
            return Objects.Asset<NamedTile>(name);
        }

        /// <summary>
        /// A blank sprite standing for art.
        /// </summary>
        internal static Sprite Sprite()
        {
            return UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Worldmap path tiles of a biome, named biome and exits (e.g. "Forest10" for east and west).
        /// </summary>
        internal static WorldmapPathTileGroup PathTiles(BiomeID biome)
        {
            var group = Objects.Asset<WorldmapPathTileGroup>(biome + "Tiles");
            foreach (RoomWalls walls in RoomWallsUtilities.Layouts.AllLayouts)
            {
                group.SetTileForExits(RoomExits.ConvertFromWalls(walls), WorldFixture.Tile(biome.ToString() + (int)walls));
            }

            return group;
        }

        /// <summary>
        /// A biome whose tiles are named by their field and height index (e.g. "groundTiles2"),
        /// with 2-tile borders 2 high, 4-tile door gaps, and decorations on its first ground tile.
        /// </summary>
        internal static BiomeInfo Biome()
        {
            var biome = Objects.Asset<BiomeInfo>("ForestBiome");
            foreach (FieldInfo field in typeof(BiomeInfo).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(TileBase[]))
                {
                    field.SetValue(biome, new[] { 0, 1, 2 }.Select(i => WorldFixture.Tile(field.Name + i)).ToArray());
                }
                else if (field.FieldType == typeof(TileBase))
                {
                    field.SetValue(biome, WorldFixture.Tile(field.Name));
                }
            }

            biome.Borders.Set("borderWidth", 2).Set("borderHeight", 2).Set("northSouthGap", 4).Set("eastWestGap", 4);
            biome.DecorationDensity = 1f;
            object Weights(params string[] decorations) => new DecorationWeights().SetItems("weightedDecorations", decorations.Select((d, i) =>
                Serialized.New(typeof(DecorationWeights), "weightedDecorations", "decoration", EngineLoop.CreatePrefab(d, go => { }), "weight", i == 0 ? 3 : 1)).ToArray());
            biome.BiomeDecorations.SetItems("tileDecorations", Serialized.New(typeof(BiomeDecorations), "tileDecorations", "tile", biome.GroundTiles[0], "weightedDecorations", Weights("Flower", "Rock")))
                .Set("largeDoodads", Weights("Tree"));
            return biome;
        }

        /// <summary>
        /// A room's markup as the room editor lays it out: 10x8 ground with a 4x3 plateau 2 high,
        /// a closed north door raising the gap (4..5, 7) to 2, shallow water at (1..2, 1) and a
        /// dirt path north at (4, 6).
        /// </summary>
        internal static MarkupMapGroup PaintedMarkup()
        {
            MarkupMapGroup markup = MelbeTiaGames.Sparklite.RoomEditor.RoomCreator.AddMarkupMapGroupToRoom(new GameObject("Room").transform);
            var ground = Objects.Asset<HeightMarkupGroundTile>("GroundMarkup");
            for (int x = 0; x < 10; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    bool plateau = x >= 3 && x <= 6 && y >= 3 && y <= 5;
                    markup.BaseHeightMarkupMap.SetTile(new Vector3Int(x, y, plateau ? 2 : 0), ground);
                }
            }

            markup.GetHeightMarkupForExit(RoomWalls.North).SetTile(new Vector3Int(4, 7, 2), ground);
            markup.GetHeightMarkupForExit(RoomWalls.North).SetTile(new Vector3Int(5, 7, 2), ground);
            SurfaceMarkupTile Surface(SurfaceID id) => Objects.Asset<SurfaceMarkupTile>(id + "Markup").Set("surface", id);
            SurfaceMarkupTile water = Surface(SurfaceID.WaterShallow);
            markup.BaseSurfaceTilemap.SetTile(new Vector3Int(1, 1, water.SurfaceTilemapZ), water);
            markup.BaseSurfaceTilemap.SetTile(new Vector3Int(2, 1, water.SurfaceTilemapZ), water);
            SurfaceMarkupTile dirt = Surface(SurfaceID.Dirt);
            markup.GetPathMarkupMapForExit(RoomWalls.North).SetTile(new Vector3Int(4, 6, dirt.SurfaceTilemapZ), dirt);
            return markup;
        }

        private sealed class NamedTile : TileBase
        {
        }
    }
}
