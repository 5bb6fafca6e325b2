using System;
using System.Linq;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.RoomEditor;
using MelbeTiaGames.Tests.Combat;
using MelbeTiaGames.Tests.World;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;

namespace MelbeTiaGames.Tests.GameLevel
{
    /// <summary>
    /// Job 7: a generated biome, from the quick-start launcher's load through GameLevelManager and Zone.Build to
    /// its rooms, tiles, decorations and portals.
    /// </summary>
    public class GeneratedBiomeTests : ArenaTest
    {
        private readonly BiomeInfo biome;

        public GeneratedBiomeTests()
        {
            this.biome = WorldFixture.Biome().Set("musicTrack", Objects.Asset<MusicTrack>("FoothillsMusic"));
            UnityEngine.Random.InitState(1);
            StartScenes.Register();
            LauncherScenes.Register();
            Objects.RegisterScene("Singletons", this.BuildSingletons);
        }

        /// <summary>
        /// The launcher's load into the Foothills builds the generated level: SceneCreator places the level
        /// manager, whose zone instantiates a room prefab for each room of the biome's blueprint at its cell, lays
        /// the zone's tiles with their collision and decorations, hands the height map to the world physics and
        /// files the portals and plays the biome's music; the hero starts at the landing zone's interior door, in
        /// that room, the only one enabled, and the opened door walks it out towards its exit point.
        /// </summary>
        [Fact]
        public void LauncherLoadBuildsTheBiomeAndStartsTheHeroAtTheLandingZoneDoor()
        {
            LauncherScenes.SetLaunchTarget(BiomeID.Foothills, RoomInfo.Category.LandingZone);
            SceneManager.LoadScene(LauncherScenes.SceneName);
            GameLevelManager level = null;
            RunUntil(() => (level = Object.FindObjectOfType<GameLevelManager>()) != null && level.HasStartedRunning, 600);

            WorldBlueprint world = ApplicationManager.Instance.CurrentSaveGameData.CurrentWorldBlueprint;
            RoomGridBlueprint grid = world.GetRoomGridForBiome(BiomeID.Foothills);
            var cells = grid.GetEnumerableEntries().Where(e => e.Item2.Room.RoomInfo != null).ToArray();
            Vector2Int origin = world.GetWorldOriginForBiomeID(BiomeID.Foothills);
            Room[] rooms = level.Zone.AllRooms.ToArray();
            foreach ((Vector2Int cell, RoomGridBlueprint.RoomCaveBlueprintPair pair) in cells)
            {
                Assert.Single(rooms, r => r.SourceInfo == pair.Room.RoomInfo && r.WorldCoordinate.Coordinate == origin + cell && r.Position == new Vector3(480f * cell.x, 272f * cell.y, 0f));
            }

            int caves = cells.Count(c => grid.GetCaveBlueprintForRoomByLocalCoordinate(c.Item1).RoomInfo?.PrimaryCategory > RoomInfo.Category.Null);
            Assert.Equal(cells.Length + caves, rooms.Length);
            Assert.Equal(caves, rooms.Count(r => r.SourceInfo.PrimaryCategory == RoomInfo.Category.CaveHoleEntrance));

            MasterTilemaps[] tiles = level.Zone.GetComponentsInChildren<MasterTilemaps>();
            Assert.Equal(new[] { "Tiles_GeneratedRooms" }.Concat(Enumerable.Range(0, caves).Select(i => "Tiles_Caves" + i)), tiles.Select(t => t.name));
            Tilemap ground = tiles[0].GetTilemapLayer(MasterTilemaps.LayerID.AllTiles);
            Assert.Equal("groundTiles0", ground.GetTile(new Vector3Int(30 * 6 + 15, 17 * 4 + 8, 0)).name);
            Assert.NotNull(ground.GetComponent<TilemapCollider2D>());
            Assert.NotEmpty(level.Zone.transform.Find("RoomDecorator GeneratedRooms").GetImmediateChildren());
            Assert.Equal(1 + caves, WorldPhysics.HeightMaps.Count);
            Assert.True(MusicManager.Instance.IsPlayingTrack(this.biome.MusicTrack));

            Room landing = level.CurrentRoom;
            Assert.Equal(RoomInfo.Category.LandingZone, landing.SourceInfo.PrimaryCategory);
            Assert.Equal(landing, level.StartingRoom);
            Assert.Equal(new[] { landing }, rooms.Where(r => r.IsEnabled));
            Portal door = level.Zone.PortalDirectory.GetPortalByID(ApplicationManager.Instance.DesiredPortalID);
            Assert.Equal(landing, door.SourceRoom);
            Assert.Equal("Town", ((PortalToScene)door).SceneToLoad);
            Assert.Equal(door.EntrySnapPoint.transform.position, level.LastSpawnedHero.transform.position);
            EngineLoop.RunFrames(60);
            Assert.True(door.GetComponent<Door>().IsOpen);
            Assert.Equal(new Vector2(0f, -60f), level.LastSpawnedHero.GetComponent<Rigidbody2D>().velocity);
            Assert.Empty(EngineLoop.Exceptions);
        }

        private void BuildSingletons()
        {
            StartScenes.BuildSingletons();
            SurfaceManager surfaces = new GameObject("SurfaceManager").AddComponent<SurfaceManager>().Filled();
            foreach (SurfaceID id in Enum.GetValues(typeof(SurfaceID)))
            {
                surfaces.Get<EnumKeyedList<SurfaceManager.SurfaceData>>("surfaceData")[id] = new SurfaceManager.SurfaceData();
            }

            new GameObject("ItemLibrary").AddComponent<ItemLibrary>().Set("emptyPatch", Objects.Asset<Patch>("EmptyPatch"));
            Object.FindObjectOfType<SaveGameManager>().InitialSaveGame.Set("equippedItems", new SaveableGUID[2])
                .Set("savedHealthPoints", new ClampedValue(10, 10)).Set("savedEnergyPoints", new ClampedValue(10, 10));
            Camera.main.GetComponent<PostProcessingBehaviour>().profile = Objects.Asset<PostProcessingProfile>("CameraProfile");

            new GameObject("BiomeInfoLibrary").AddComponent<BiomeInfoLibrary>().SetItems(
                "biomes",
                Serialized.New(typeof(BiomeInfoLibrary), "biomes", "biomeID", BiomeID.Foothills, "biomeInfo", this.biome),
                Serialized.New(typeof(BiomeInfoLibrary), "biomes", "biomeID", BiomeID.Caves, "biomeInfo", this.biome));
            new GameObject("RoomPrefabLibrary").AddComponent<RoomPrefabLibrary>();
            var creator = new RoomCreator(this.biome, Objects.Asset<HeightMarkupGroundTile>("GroundMarkup"));
            Room[] roomPrefabs = Object.FindObjectOfType<MelbeTiaGames.Sparklite.WorldGen.RoomInfoLibrary>().AllRooms.Select(info => this.RoomPrefab(creator, info)).ToArray();
            new GameObject("RoomPrefabs").AddComponent<RoomPrefabLibraryShard>().Editor_AddRoomsToShard(roomPrefabs);

            Enum move = Arena.Id(typeof(Fighter), "AnimID", "Move");
            AnimTemplate anims = Arena.Anims((move, 1f, true));
            anims.GetAnimFromEnum(move).Set("motionCurve", Curve.CreateCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
            GameObject levelPrefab = Objects.Prefab("GeneratedLevel", go =>
            {
                Zone zone = go.AddComponent<Zone>();
                go.AddComponent<GameLevelManager>()
                    .Set("heroPrefab", Arena.Hero(h => h.Set("landingFXPrefab", Arena.Fx("Dust")).Set("currentAnimTemplate", anims)))
                    .Set("companionPrefab", Arena.Companion())
                    .Set("zone", zone);
            });
            Object.FindObjectOfType<SceneCreator>().SetItems("defaultPrefabsInScene", levelPrefab);
        }

        /// <summary>
        /// The room prefab for <paramref name="info"/>, built by the room editor; a landing zone holds its
        /// interior door, a portal to another scene.
        /// </summary>
        private Room RoomPrefab(RoomCreator creator, RoomInfo info)
        {
            Room room = null;
            Objects.Prefab(info.name + "Builder", go =>
            {
                room = creator.BuildRoom(info.name, RoomExits.Layouts.Any);
                if (info.PrimaryCategory == RoomInfo.Category.LandingZone)
                {
                    GameObject doorObject = Objects.Child(room.gameObject, "InteriorDoor", typeof(Node));
                    doorObject.transform.localPosition = new Vector3(240f, 200f, 0f);
                    Door door = doorObject.AddComponent<Door>();
                    Node exitPoint = Objects.Add<Node>(doorObject, "ExitWalkPoint");
                    exitPoint.transform.localPosition = new Vector3(0f, -40f, 0f);
                    doorObject.AddComponent<DoorInteractable>().Set("enterWalkPoint", Objects.Add<Node>(doorObject, "EnterWalkPoint")).Set("exitWalkPoint", exitPoint);
                    doorObject.AddComponent<PortalToScene>().EntrySnapPoint = doorObject.GetComponent<Node>();
                    room.SetItems("doorMappings", Activator.CreateInstance(typeof(Room).GetNestedType("RelativeDoorMapping", BindingFlags.NonPublic), RoomDoorBindings.RelativeKey.InteriorDoor, door));
                }

                foreach (MonoBehaviour script in room.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    script.Filled();
                }
            });
            return room;
        }
    }
}
