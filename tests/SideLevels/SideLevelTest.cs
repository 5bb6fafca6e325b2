using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace MelbeTiaGames.Tests.SideLevels
{
    /// <summary>
    /// Base of the side level tests: the host's "Singletons" scene with save slot 0 picked, and a level scene of
    /// rooms side by side (480 x 270 each, the spawn point in the first) whose level manager is
    /// <typeparamref name="T"/>, loaded as a portal loads it: through <see cref="ApplicationManager.LoadScene"/>.
    /// </summary>
    public abstract class SideLevelTest<T> : ArenaTest
        where T : GameLevelManager
    {
        /// <summary>The furnace reward sources the application hands to a new save's meta loot table.</summary>
        protected readonly List<RewardSourceID> FurnaceRewards = Enumerable.Range(0, 20).Select(i => Objects.Asset<RewardSourceID>("Furnace" + i)).ToList();

        protected T Level { get; private set; }

        protected Room[] Rooms { get; private set; }

        protected static SaveGameData Save
        {
            get { return ApplicationManager.Instance.CurrentSaveGameData; }
        }

        /// <summary>
        /// Loads the "Singletons" scene and picks save slot 0, then loads the level scene <paramref name="scene"/>
        /// of <paramref name="rooms"/> rooms for <paramref name="variant"/>; <paramref name="furnish"/> adds to it
        /// as its scene file would. Frames run until the level is running.
        /// </summary>
        protected T Load(string scene, int variant, int rooms, Action<T> furnish = null, Character hero = null)
        {
            this.LoadSingletons();
            Character heroPrefab = hero ?? Arena.Hero();
            Objects.RegisterScene(scene, () =>
            {
                GameObject levelObject = new GameObject("LevelManager");
                Zone zone = levelObject.AddComponent<Zone>();
                this.Rooms = Enumerable.Range(0, rooms).Select(i => Objects.Child(null, "Room" + i, typeof(Room)).GetComponent<Room>()).ToArray();
                for (int i = 0; i < rooms; i++)
                {
                    this.Rooms[i].transform.position = new Vector3(i * 480f, 0f, 0f);
                }

                zone.SetUpInEditor(this.Rooms, this.Rooms.Select(r => new CompiledHeightMarkupMap(Room.StandardSize)).ToList(), WeatherID.None, null);
                Node spawn = Objects.Add<Node>(this.Rooms[0].gameObject, "Spawn");
                spawn.transform.position = new Vector3(240f, 135f, 0f);
                this.Level = levelObject.AddComponent<T>().Set("heroPrefab", heroPrefab).Set("zone", zone).Set("spawnPoint", spawn);
                furnish?.Invoke(this.Level);
            });
            ApplicationManager.Instance.LoadScene(scene, variant, -1);
            RunUntil(() => this.Level != null && this.Level.HasStartedRunning, 300);
            EngineLoop.RunFrames(2);
            Assert.Empty(EngineLoop.Exceptions);
            return this.Level;
        }

        /// <summary>
        /// Loads the "Singletons" scene as the game does at start and picks save slot 0.
        /// </summary>
        protected void LoadSingletons()
        {
            Objects.RegisterScene("Singletons", this.BuildSingletons);
            SceneManager.LoadScene("Singletons");
            EngineLoop.RunFrame();
            LevelManager.IsSingletonSceneLoaded = true;
            SaveGameManager.Instance.SetCurrentGameIndex(0);
        }

        /// <summary>
        /// A door of <paramref name="room"/> at <paramref name="x"/>, <paramref name="y"/> in it: a portal to another
        /// portal that the hero walks through, with its snap point and walk points.
        /// </summary>
        protected static DoorInteractable Door(Room room, string name, float x = 240f, float y = 135f)
        {
            GameObject door = Objects.Child(room.gameObject, name, typeof(Node), typeof(Door), typeof(PortalToPortal));
            door.transform.localPosition = new Vector3(x, y, 0f);
            Node snap = Arena.Node(door, NodeID.Snap);
            door.GetComponent<PortalToPortal>().EntrySnapPoint = snap;
            return door.AddComponent<DoorInteractable>().Set("enterWalkPoint", Arena.Node(door, NodeID.Attach0)).Set("exitWalkPoint", Arena.Node(door, NodeID.Attach1));
        }

        /// <summary>
        /// Gives <paramref name="room"/> its doors by where they lead (<paramref name="keysAndDoors"/>: key, door, ...).
        /// </summary>
        protected static void MapDoors(Room room, params object[] keysAndDoors)
        {
            object[] mappings = new object[keysAndDoors.Length / 2];
            for (int i = 0; i < mappings.Length; i++)
            {
                mappings[i] = Activator.CreateInstance(typeof(Room).GetNestedType("RelativeDoorMapping", BindingFlags.NonPublic), keysAndDoors[2 * i], ((Component)keysAndDoors[(2 * i) + 1]).GetComponent<Door>());
            }

            room.SetItems("doorMappings", mappings);
        }

        /// <summary>
        /// Puts the hero at the centre of room <paramref name="index"/> and runs frames until the level has entered it.
        /// </summary>
        protected void MoveHeroTo(int index)
        {
            this.Level.LastSpawnedHero.transform.position = new Vector3((index * 480f) + 240f, 135f, 0f);
            RunUntil(() => this.Level.CurrentRoom == this.Rooms[index], 30);
            EngineLoop.RunFrames(5);
        }

        private void BuildSingletons()
        {
            StartScenes.BuildSingletons();
            Object.FindObjectOfType<ApplicationManager>().Set("furnaceRewardIDs", this.FurnaceRewards);
        }
    }
}
