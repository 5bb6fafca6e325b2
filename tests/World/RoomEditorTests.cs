using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.RoomEditor;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace MelbeTiaGames.Tests.World
{
    public class RoomEditorTests : EngineTest
    {
        private static string Row(CompiledHeightMarkupMap map, int y)
        {
            return string.Concat(Enumerable.Range(0, map.Size.x).Select(x => map.GetTileDataAtCell(x, y).IsEmpty ? "." : map.GetTileDataAtCell(x, y).Height.ToString()));
        }

        [Fact]
        public void RoomCreatorBuildsARoomWithBorderWallsDoorGapsAndWallStampsForClosedExits()
        {
            BiomeInfo biome = WorldFixture.Biome().Set("doodadWallStampGroup", Objects.Prefab("Stamps", go => { go.AddComponent<PolygonCollider2D>(); go.AddComponent<ObjectStampGroup>(); }).GetComponent<ObjectStampGroup>());
            var creator = new RoomCreator(biome, Objects.Asset<HeightMarkupGroundTile>("GroundMarkup"));
            Room room = creator.BuildRoom("Room", new RoomExits(RoomExitOpening.Open, RoomExitOpening.Closed, RoomExitOpening.Either, RoomExitOpening.Open));

            // A 30x17 room: 2-high borders 2 wide; open north and west doors are gaps, the closed
            // east one is wall, the optional south one is a gap walled only by its own layer.
            CompiledHeightMarkupMap floor = room.CompiledMarkupMapGroup.GetCompiledHeightMarkupForExit(RoomWalls.None);
            Assert.Equal((6, new Vector2Int(30, 17)), (room.Version, floor.Size));
            Assert.Equal("2222222222222" + "0000" + "2222222222222", RoomEditorTests.Row(floor, 16));
            Assert.Equal("2222222222222" + "0000" + "2222222222222", RoomEditorTests.Row(floor, 0));
            Assert.Equal("00" + new string('0', 26) + "22", RoomEditorTests.Row(floor, 8));
            Assert.Equal("22" + new string('0', 26) + "22", RoomEditorTests.Row(floor, 3));
            CompiledHeightMarkupMap southDoor = room.CompiledMarkupMapGroup.GetCompiledHeightMarkupForExit(RoomWalls.South);
            Assert.Equal((new Vector2Int(13, 0), new Vector2Int(4, 2), "2222"), (southDoor.Origin, southDoor.Size, RoomEditorTests.Row(southDoor, 0)));
            Assert.Equal(Vector2Int.zero, room.CompiledMarkupMapGroup.GetCompiledHeightMarkupForExit(RoomWalls.East).Size);

            // The gameplay grid holds a wall stamp for each side that is not always open, shown only
            // while that side is closed.
            Assert.Equal(room.GameplayGrid.transform, room.GridGameObjectsTilemap.transform.parent);
            Assert.Equal(new[] { "East_Stamps", "South_Stamps" }, room.GridGameObjectsTilemap.transform.GetImmediateChildren().Select(t => t.name).OrderBy(n => n));
            Assert.Equal(new[] { RoomExitOpening.Closed, RoomExitOpening.Closed }, room.ExitSpecificObjects.Select(g => g.RequiredExits[g.Objects[0].name.StartsWith("East") ? RoomWalls.East : RoomWalls.South]));
            Assert.All(room.ExitSpecificObjects, g => Assert.Equal(RoomExitOpening.Either, g.RequiredExits.North));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void PreviewerBuildsTheRoomForTheWallsAskedAndLeavesTheMarkupAsItWas()
        {
            MarkupMapGroup markup = WorldFixture.PaintedMarkup();
            markup.GetHeightMarkupForExit(RoomWalls.South).gameObject.SetActive(false);
            var previewer = new GameObject("RoomPreviewer").AddComponent<RoomPreviewer>();
            previewer.SyncedRoom = markup.transform.parent.gameObject.AddComponent<Room>().Filled();
            previewer.MarkupTileGroup = markup;
            previewer.SetBiome(WorldFixture.Biome());

            // With the north wall asked for, the door gap is raised, a heightmap is made from the
            // markup, and the tiles get a border two wide, drawn from the rows two above the markup.
            previewer.GenerateForWalls(RoomWalls.North, RoomWalls.None);
            Assert.Equal("0000220000", RoomEditorTests.Row(previewer.LastCompiledHeightMakupMap, 7));
            Assert.NotNull(previewer.ScreenHeightmap);
            Tilemap all = previewer.GetComponentInChildren<MasterTilemaps>().GetTilemapLayer(MasterTilemaps.LayerID.AllTiles);
            Assert.Equal(new BoundsInt(-2, 0, 0, 14, 12, 3), all.cellBounds);
            string picture = string.Join("/", Enumerable.Range(0, 12).Reverse().Select(y => string.Concat(Enumerable.Range(-2, 14).Select(x => all.GetFrontmostTile(new Vector2Int(x, y))?.name.Substring(0, 1) ?? "."))));
            Assert.Equal("......gg....../......gg....../......gg....../......ww....../gggggggggggggg/gggggggggggggg/gggggggggggggg/"
                + "gggggwwwwggggg/gggggwwwwggggg/gggggggggggggg/gggggggggggggg/gggggggggggggg", picture);
            Assert.NotNull(all.GetComponent<CompositeCollider2D>());
            Assert.NotEmpty(previewer.GetComponentInChildren<RoomDecorator>().transform.GetImmediateChildren());
            Assert.Equal(new[] { true, true, true, false, true }, RoomWallsUtilities.AllDirectionsAndNone.Select(w => markup.GetHeightMarkupForExit(w).gameObject.activeSelf));

            // Asked again with the door open and the north path, the previous build is replaced.
            previewer.GenerateForWalls(RoomWalls.None, RoomWalls.North);
            Assert.Equal("0000000000", RoomEditorTests.Row(previewer.LastCompiledHeightMakupMap, 7));
            MasterTilemaps tiles = previewer.GetComponentInChildren<MasterTilemaps>();
            Assert.Single(previewer.GetComponentsInChildren<MasterTilemaps>());
            Assert.NotNull(tiles.GetSurfaceTilemapLayer(SurfaceID.Dirt).GetTile(new Vector3Int(4, 6, 0)));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void PreviewerCreatesSavesAndLoadsRoomsThroughItsSaveLoader()
        {
            var previewer = new GameObject("RoomPreviewer").AddComponent<RoomPreviewer>()
                .Set("roomSaveLoader", new GameObject("SaveLoader").AddComponent<RoomSaveLoader>().Set("groundMarkupTile", Objects.Asset<HeightMarkupGroundTile>("GroundMarkup")));
            previewer.transform.position = new Vector3(100f, 50f, 0f);
            previewer.SetBiome(WorldFixture.Biome());

            // A new room is built with ground and border walls, synced under the previewer where asked.
            Room created = previewer.CreateNewRoom("NewRoom", new Vector3(10f, 20f, 0f), RoomExits.Layouts.Any);
            Assert.Equal((created, previewer.transform, new Vector3(10f, 20f, 0f)), (previewer.SyncedRoom, created.transform.parent, created.transform.position));
            Assert.Equal("22" + new string('0', 26) + "22", RoomEditorTests.Row(created.CompiledMarkupMapGroup.GetCompiledHeightMarkupForExit(RoomWalls.None), 3));

            // Saved, it becomes an inactive copy named after it.
            GameObject prefab = previewer.SaveRoomAsPrefab();
            Assert.Equal(("NewRoom", false), (prefab.name, prefab.activeSelf));
            Assert.Equal(created.CompiledMarkupMapGroup.GetCompiledHeightMarkupForExit(RoomWalls.None).Size, prefab.GetComponent<Room>().CompiledMarkupMapGroup.GetCompiledHeightMarkupForExit(RoomWalls.None).Size);

            // A room info loads its room prefab from the library at the previewer, at the latest version.
            new GameObject("RoomPrefabLibrary").AddComponent<RoomPrefabLibrary>().AddRoom(Objects.Prefab("Cave", go => go.AddComponent<Room>().Version = 5).GetComponent<Room>());
            Room loaded = previewer.LoadRoomInfo(WorldFixture.Room("Cave", RoomInfo.Category.Null));
            Assert.Equal((loaded, "Cave", 6), (previewer.SyncedRoom, loaded.name, loaded.Version));
            Assert.Equal((previewer.transform, previewer.transform.position), (loaded.transform.parent, loaded.transform.position));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void UpgradeTakesOldRoomsUpTheirVersionsAndLeavesUnknownOnesAlone()
        {
            // A version 1 room (no path markup, doodads in their own tilemap, enemies, mottling and
            // decals beside the gameplay grid) is taken to the current version once.
            var old = new GameObject("OldRoom");
            Room room = old.AddComponent<Room>().Filled();
            room.OriginalMarkupMap = RoomCreator.AddMarkupMapGroupToRoom(old.transform);
            foreach (RoomWalls wall in RoomWallsUtilities.AllDirections)
            {
                room.OriginalMarkupMap.SetPathTilesForExit(wall, null);
            }

            Transform Child(string name, Transform parent = null)
            {
                var child = new GameObject(name).transform;
                child.SetParent(parent ?? old.transform, false);
                return child;
            }

            Child("GameplayGrid").gameObject.AddComponent<Grid>();
            Transform doodads = Child("Doodads");
            doodads.gameObject.AddComponent<Tilemap>();
            Child("Bush", doodads);
            Child("Stone", doodads);
            Child("Slime", Child("Enemies"));
            Child("Mottling");
            Child("Decals");

            Assert.True(RoomCreator.UpgradeRoomToLatestVersion(room));
            Assert.Equal(6, room.Version);
            Assert.False(RoomCreator.UpgradeRoomToLatestVersion(room));
            Assert.All(RoomWallsUtilities.AllDirections, w => Assert.NotNull(room.OriginalMarkupMap.GetPathMarkupMapForExit(w)));
            Assert.Equal("GameplayGrid", room.GameplayGrid.name);
            Assert.Equal(new[] { "Bush", "Slime", "Stone" }, room.GridGameObjectsTilemap.transform.GetImmediateChildren().Select(t => t.name).OrderBy(n => n));
            Assert.Equal(new[] { "GameplayGrid", "MarkupMapGroup" }, old.transform.GetImmediateChildren().Select(t => t.name).OrderBy(n => n));

            // A version 4 room hands the exits of its exit-specific groups to the compiled objects in
            // them and ends at the current version.
            Room newer = new GameObject("NewerRoom").AddComponent<Room>().Filled();
            newer.Version = 4;
            var door = new GameObject("Door");
            door.AddComponent<CompiledRoomObjectUser>();
            door.transform.SetParent(newer.transform);
            var plant = new GameObject("Plant");
            plant.transform.SetParent(newer.transform);
            RoomExits eastClosed = new RoomExits(RoomExits.Layouts.Any) { East = RoomExitOpening.Closed };
            newer.AddExitSpecificObjects_Editor(eastClosed, door, plant);
            Assert.True(RoomCreator.UpgradeRoomToLatestVersion(newer));
            Assert.Equal(6, newer.Version);
            Assert.Equal(eastClosed, door.GetComponent<CompiledRoomObjectUser>().ConditionalExits);
            Assert.Equal(new[] { plant }, newer.ExitSpecificObjects.Single().Objects);

            // A room of no known version, and one already current, are left as they are.
            Assert.False(RoomCreator.UpgradeRoomToLatestVersion(new GameObject("Unknown").AddComponent<Room>().Filled()));
            Assert.False(RoomCreator.UpgradeRoomToLatestVersion(newer));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A room the room creator built, instantiated as a level instantiates a room prefab, gets its serialized
        /// arrays filled, so disabling it (which silences its sounds) throws nothing.
        /// </summary>
        [Fact]
        public void RoomBuiltByTheCreatorCanBeInstantiatedAndDisabled()
        {
            var creator = new RoomCreator(WorldFixture.Biome(), Objects.Asset<HeightMarkupGroundTile>("GroundMarkup"));
            Room room = UnityEngine.Object.Instantiate(creator.BuildRoom("Room", RoomExits.Layouts.Any));
            room.gameObject.SetActive(false);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
