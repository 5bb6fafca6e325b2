using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.RoomEditor;
using MelbeTiaGames.Tests.Combat;
using MelbeTiaGames.Tests.World;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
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
        private readonly Part rutNut = Objects.Asset<Part>("RutNut");
        private Hero heroPrefab;
        private Companion companionPrefab;

        public GeneratedBiomeTests()
        {
            this.biome = WorldFixture.Biome().Set("musicTrack", Objects.Asset<MusicTrack>("FoothillsMusic"));
            UnityEngine.Random.InitState(1);
            StartScenes.Register();
            LauncherScenes.Register();
            Objects.RegisterScene("Singletons", this.BuildSingletons);
        }

        /// <summary>
        /// The launcher's load into the Foothills builds the generated level: SceneCreator places the level manager,
        /// whose zone instantiates a room prefab for each room of the biome's blueprint at its cell (and one for each
        /// cave), lays the zone's tiles with their collision and decorations, hands the height maps to the world
        /// physics, files the portals and plays the biome's music. The hero starts at the landing zone's interior
        /// door, in that room: the only one enabled, the one the camera is kept to, the only one whose enemy spawner
        /// has spawned; the opened door walks the hero out towards its exit point. A RutNut the hero gets is marked
        /// found in that room, another part is not.
        /// </summary>
        [Fact]
        public void LauncherLoadBuildsTheBiomeAndStartsTheHeroAtTheLandingZoneDoor()
        {
            GameLevelManager level = GeneratedBiomeTests.Launch();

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
            Assert.NotNull(ground.GetComponent<TilemapCollider2D>());
            Assert.NotEmpty(level.Zone.transform.Find("RoomDecorator GeneratedRooms").GetImmediateChildren());
            Assert.Equal(1 + caves, WorldPhysics.HeightMaps.Count);
            Assert.True(MusicManager.Instance.IsPlayingTrack(this.biome.MusicTrack));

            Room landing = level.CurrentRoom;
            Assert.Equal(RoomInfo.Category.LandingZone, landing.SourceInfo.PrimaryCategory);
            Assert.Equal(landing, level.StartingRoom);
            Assert.Equal("groundTiles0", ground.GetTile(Vector3Int.FloorToInt(landing.Position / 16f) + new Vector3Int(15, 8, 0)).name);
            Assert.Equal(new[] { landing }, rooms.Where(r => r.IsEnabled));
            Assert.Equal(landing.GetLinkedBounds(), ProCamera2D.Instance.GetComponent<ProCamera2DNumericBoundaries>().Get<Rect?>("Area"));
            Portal door = level.Zone.PortalDirectory.GetPortalByID(ApplicationManager.Instance.DesiredPortalID);
            Assert.Equal(landing, door.SourceRoom);
            Assert.Equal("Town", ((PortalToScene)door).SceneToLoad);
            Assert.Equal(door.EntrySnapPoint.transform.position, level.LastSpawnedHero.transform.position);
            EngineLoop.RunFrames(60);
            Assert.True(door.GetComponent<Door>().IsOpen);
            Assert.Equal(new Vector2(0f, -60f), level.LastSpawnedHero.GetComponent<Rigidbody2D>().velocity);
            Assert.Equal(landing.Enemies, Object.FindObjectsOfType<Grunt>());
            Assert.Equal(landing.Position + new Vector3(300f, 100f, 0f), landing.Enemies[0].transform.position);

            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            level.LastSpawnedHero.Inventory.AddReward(Objects.Asset<Part>("Cog"));
            Assert.False(save.IsRutNutFoundForRoom(landing));
            level.LastSpawnedHero.Inventory.AddReward(this.rutNut);
            Assert.True(save.IsRutNutFoundForRoom(landing));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Each cave hole the blueprint asks for gets its door from the spawner of its room, filed with the door in
        /// its cave's ceiling, each leading to the other; a hero using a hole door comes out of the cave's ceiling
        /// door, the cave becoming the current room. (A hole door starts working once its room is entered, the hero
        /// brought there first.)
        /// </summary>
        [Fact]
        public void CaveHoleDoorsSpawnedInTheirRoomsLeadToTheirCavesAndBack()
        {
            GameLevelManager level = GeneratedBiomeTests.Launch();
            Hero hero = level.LastSpawnedHero;
            Room[] caves = level.Zone.AllRooms.Where(r => r.SourceInfo.PrimaryCategory == RoomInfo.Category.CaveHoleEntrance).ToArray();
            PortalToPortal[] holes = level.Zone.AllRooms.Where(r => r.SourceInfo.HasCaveDoor).SelectMany(r => r.GetComponentsInChildren<PortalToPortal>(true)).ToArray();
            Assert.Equal(caves.Length, holes.Length);
            Assert.Equal(caves.Length, level.Zone.GetComponentsInChildren<DoorSpawner>(true).Length);
            foreach (PortalToPortal hole in holes)
            {
                Assert.Equal(Portal.ConnectionDirection.TwoWay, hole.Connectedness);
                Assert.Equal(hole, level.Zone.PortalDirectory.GetPortalByID(hole.PortalID));
                Assert.Contains(hole.DestinationRoom, caves);
            }

            InteractableUser user = hero.GetComponent<InteractableUser>();
            RunUntil(() => !user.IsInteracting, 600);
            hero.GetComponent<BaseController2D>().SnapToPosition(holes[0].GetComponent<Node>().TopDownPosition + new TopDown2DVector(new Vector2(0f, -30f), 0f));
            RunUntil(() => level.CurrentRoom == holes[0].SourceRoom, 60);
            EngineLoop.RunFrames(30);
            user.StartUsingInteractableWhenAble(holes[0].GetComponent<DoorInteractable>());
            RunUntil(() => level.CurrentRoom == holes[0].DestinationRoom, 300);
            Assert.True(level.CurrentRoom.IsEnabled);
            Assert.Equal(holes[0].DestinationPortal.EntrySnapPoint.transform.position, hero.transform.position);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Leaving through the landing zone's door loads the scene it names, the biome's height maps going with the
        /// level; coming back through the portal last used rebuilds the biome with the hero at that door again.
        /// </summary>
        [Fact]
        public void LeavingByTheLandingDoorAndComingBackStartsTheHeroAtThatDoor()
        {
            Objects.RegisterScene("Town", this.BuildTown);
            GameLevelManager level = GeneratedBiomeTests.Launch();
            int doorID = ApplicationManager.Instance.DesiredPortalID;
            InteractableUser user = level.LastSpawnedHero.GetComponent<InteractableUser>();
            RunUntil(() => !user.IsInteracting, 600);
            user.StartUsingInteractableWhenAble(level.Zone.PortalDirectory.GetPortalByID(doorID).GetComponent<DoorInteractable>());
            GameLevelManager town = null;
            RunUntil(() => (town = Object.FindObjectOfType<GameLevelManager>()) != level && town != null && town.HasStartedRunning, 600);
            Assert.False(SceneManager.GetSceneByName("GeneratedZone").isLoaded);
            Assert.Single(WorldPhysics.HeightMaps);

            ApplicationManager.Instance.LoadIntoPreviouslyUsedPortal(0);
            RunUntil(() => (level = Object.FindObjectOfType<GameLevelManager>()) != town && level != null && level.HasStartedRunning, 600);
            Portal door = level.Zone.PortalDirectory.GetPortalByID(doorID);
            Assert.Equal((BiomeID.Foothills, doorID), (ApplicationManager.Instance.DesiredBiomeID, ApplicationManager.Instance.DesiredPortalID));
            Assert.Equal(door.SourceRoom, level.CurrentRoom);
            Assert.Equal(door.EntrySnapPoint.transform.position, level.LastSpawnedHero.transform.position);
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static GameLevelManager Launch()
        {
            LauncherScenes.SetLaunchTarget(BiomeID.Foothills, RoomInfo.Category.LandingZone);
            SceneManager.LoadScene(LauncherScenes.SceneName);
            GameLevelManager level = null;
            RunUntil(() => (level = Object.FindObjectOfType<GameLevelManager>()) != null && level.HasStartedRunning, 600);
            return level;
        }

        private void BuildSingletons()
        {
            StartScenes.BuildSingletons();
            Object.FindObjectOfType<ItemLibrary>().Get<Part.EnumKeyedListPart>("parts")[PartID.RutNut] = this.rutNut;
            Object.FindObjectOfType<BiomeInfoLibrary>().SetItems(
                "biomes",
                Serialized.New(typeof(BiomeInfoLibrary), "biomes", "biomeID", BiomeID.Foothills, "biomeInfo", this.biome),
                Serialized.New(typeof(BiomeInfoLibrary), "biomes", "biomeID", BiomeID.Caves, "biomeInfo", this.biome));
            var creator = new RoomCreator(this.biome, Objects.Asset<HeightMarkupGroundTile>("GroundMarkup"));
            Grunt grunt = Arena.Grunt("Grunt", Team.Badguys, 3);
            Room[] roomPrefabs = Object.FindObjectOfType<MelbeTiaGames.Sparklite.WorldGen.RoomInfoLibrary>().AllRooms.Select(info => GeneratedBiomeTests.RoomPrefab(creator, info, grunt)).ToArray();
            new GameObject("RoomPrefabs").AddComponent<RoomPrefabLibraryShard>().Editor_AddRoomsToShard(roomPrefabs);

            Enum move = Arena.Id(typeof(Fighter), "AnimID", "Move");
            AnimTemplate anims = Arena.Anims((move, 1f, true));
            anims.GetAnimFromEnum(move).Set("motionCurve", Curve.CreateCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
            this.heroPrefab = Arena.Hero(h => h.Set("landingFXPrefab", Arena.Fx("Dust")).Set("currentAnimTemplate", anims));
            this.companionPrefab = Arena.Companion();
            GameObject levelPrefab = Objects.Prefab("GeneratedLevel", go =>
            {
                Zone zone = go.AddComponent<Zone>();
                go.AddComponent<GameLevelManager>().Set("heroPrefab", this.heroPrefab).Set("companionPrefab", this.companionPrefab).Set("zone", zone);
            });
            Object.FindObjectOfType<SceneCreator>().SetItems("defaultPrefabsInScene", levelPrefab);
        }

        /// <summary>
        /// The town: a level of one room, the hero spawned in its middle.
        /// </summary>
        private void BuildTown()
        {
            GameObject town = new GameObject("TownLevel");
            Zone zone = town.AddComponent<Zone>();
            Room square = new GameObject("Square").AddComponent<Room>();
            zone.SetUpInEditor(new[] { square }, new List<CompiledHeightMarkupMap> { new CompiledHeightMarkupMap(Room.StandardSize) }, WeatherID.None, null);
            Node spawn = Objects.Add<Node>(null, "Spawn");
            spawn.transform.position = new Vector3(240f, 135f, 0f);
            town.AddComponent<GameLevelManager>().Set("heroPrefab", this.heroPrefab).Set("companionPrefab", this.companionPrefab).Set("zone", zone).Set("spawnPoint", spawn);
        }

        /// <summary>
        /// The room prefab for <paramref name="info"/>, built by the room editor. A landing zone holds its interior
        /// door, a portal to another scene; a room with a cave hole, a spawner of the hole's door; a cave, the door
        /// in its ceiling. Each holds an enemy spawner of <paramref name="enemy"/>.
        /// </summary>
        private static Room RoomPrefab(RoomCreator creator, RoomInfo info, Character enemy)
        {
            Room room = null;
            Objects.Prefab(info.name + "Builder", go =>
            {
                room = creator.BuildRoom(info.name, RoomExits.Layouts.Any);
                GameObject spawnPoint = Objects.Child(room.gameObject, "EnemySpawner", typeof(SpriteRenderer), typeof(Node));
                spawnPoint.transform.localPosition = new Vector3(300f, 100f, 0f);
                spawnPoint.AddComponent<EnemySpawner>().Filled().Set("pickMethod", 2)
                    .AddCharacterToPool(new EnemySpawner.CharacterAtDifficulty { Character = enemy, Difficulties = EnemySpawner.Difficulties.Easy });
                if (info.PrimaryCategory == RoomInfo.Category.LandingZone)
                {
                    GeneratedBiomeTests.MapDoor(room, RoomDoorBindings.RelativeKey.InteriorDoor, GeneratedBiomeTests.Door<PortalToScene>(room.gameObject, "InteriorDoor"));
                }
                else if (info.PrimaryCategory == RoomInfo.Category.CaveHoleEntrance)
                {
                    GeneratedBiomeTests.MapDoor(room, RoomDoorBindings.RelativeKey.Ceiling, GeneratedBiomeTests.Door<PortalToPortal>(room.gameObject, "CeilingDoor"));
                }
                else if (info.HasCaveDoor)
                {
                    Node spawnNode = Objects.Add<Node>(room.gameObject, "CaveHoleNode");
                    spawnNode.transform.localPosition = new Vector3(240f, 136f, 0f);
                    Door holeDoor = Objects.Prefab("CaveHoleDoor", door => GeneratedBiomeTests.Door<PortalToPortal>(door, null)).GetComponent<Door>();
                    Objects.Add<DoorSpawner>(room.gameObject, "CaveHoleSpawner").Set("spawnNode", spawnNode).Set("doorToSpawn", holeDoor);
                }
            });
            return room;
        }

        /// <summary>
        /// A door (child <paramref name="name"/> of <paramref name="parent"/>, or <paramref name="parent"/> itself
        /// when no name is given) at the top middle of a room, its user coming out 40 units below it through a
        /// portal <typeparamref name="T"/>.
        /// </summary>
        private static Door Door<T>(GameObject parent, string name)
            where T : Portal
        {
            GameObject doorObject = name == null ? parent : Objects.Child(parent, name);
            Node snap = doorObject.AddComponent<Node>();
            doorObject.transform.localPosition = name == null ? Vector3.zero : new Vector3(240f, 200f, 0f);
            Node exitPoint = Objects.Add<Node>(doorObject, "ExitWalkPoint");
            exitPoint.transform.localPosition = new Vector3(0f, -40f, 0f);
            Door door = doorObject.AddComponent<Door>();
            doorObject.AddComponent<DoorInteractable>().Set("enterWalkPoint", Objects.Add<Node>(doorObject, "EnterWalkPoint")).Set("exitWalkPoint", exitPoint);
            doorObject.AddComponent<T>().EntrySnapPoint = snap;
            return door;
        }

        private static void MapDoor(Room room, RoomDoorBindings.RelativeKey key, Door door)
        {
            room.SetItems("doorMappings", Activator.CreateInstance(typeof(Room).GetNestedType("RelativeDoorMapping", BindingFlags.NonPublic), key, door));
        }
    }
}
