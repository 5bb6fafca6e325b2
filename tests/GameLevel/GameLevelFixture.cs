using System;
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;

namespace MelbeTiaGames.Tests.GameLevel
{
    /// <summary>
    /// Base of the gameplay level tests: the "Singletons" scene of the combat tests, with the achievement data a
    /// level awards from set to the tests' own, the primary player's achievements cleared; no player before or
    /// after each test.
    /// </summary>
    public abstract class GameLevelTest : ArenaTest
    {
        protected readonly UserStat DefeatStat = Objects.Asset<UserStat>("DefeatAnEnemy");
        protected readonly UserAchievement HammerAchievement = Objects.Asset<UserAchievement>("HammerEnemies");

        protected GameLevelTest()
        {
            StartScenes.Register();
            Arena.Singletons();
            LevelManager.IsSingletonSceneLoaded = true;
            ApplicationManager.Instance.GlobalAchievementData
                .Set("defeatAnEnemyStat", this.DefeatStat)
                .Set("hammerEnemiesConsecutivelyAchievement", this.HammerAchievement)
                .Set("requiredConsecutiveHammerHits", 2);
            PlatformUserService.ResetAll();
        }

        protected Currency Scrap
        {
            get { return ItemLibrary.Instance.Currencies.Scrap; }
        }

        protected static SaveGameData Save
        {
            get { return ApplicationManager.Instance.CurrentSaveGameData; }
        }

        /// <summary>
        /// Loads, as the game loads a level, the scene "GameLevel": a GameLevelManager whose zone holds
        /// <paramref name="roomCount"/> rooms side by side (480 x 270 each, the first at the origin), its spawn point
        /// in the first room's middle, and a game-over dialog; the companion spawned always or only once the save has
        /// it; <paramref name="setUp"/> adds to the scene; runs it until the level is running.
        /// </summary>
        protected static GameLevelManager Level(Hero hero, Companion companion, bool alwaysSpawnCompanion = true, int roomCount = 2, Action<GameLevelManager> setUp = null)
        {
            GameLevelManager manager = null;
            Objects.RegisterScene(
                "GameLevel",
                () =>
                {
                    GameObject levelObject = new GameObject("LevelManager");
                    Zone zone = levelObject.AddComponent<Zone>();
                    Room[] rooms = Enumerable.Range(0, roomCount).Select(i => new GameObject("Room" + i).AddComponent<Room>()).ToArray();
                    for (int i = 0; i < rooms.Length; i++)
                    {
                        rooms[i].transform.position = new Vector3(480f * i, 0f, 0f);
                    }

                    zone.SetUpInEditor(rooms, rooms.Select(r => new CompiledHeightMarkupMap(Room.StandardSize)).ToList(), WeatherID.None, null);
                    GameObject spawn = new GameObject("Spawn", typeof(Node));
                    spawn.transform.position = new Vector3(240f, 135f, 0f);
                    manager = levelObject.AddComponent<GameLevelManager>()
                        .Set("heroPrefab", hero)
                        .Set("companionPrefab", companion)
                        .Set("alwaysSpawnCompanion", alwaysSpawnCompanion)
                        .Set("zone", zone)
                        .Set("spawnPoint", spawn.GetComponent<Node>())
                        .Set("gameOverUIDialogPrefab", Objects.Prefab("GameOverDialog", go => go.AddComponent<Canvas>().gameObject.AddComponent<UIDialog>()).GetComponent<UIDialog>());
                    setUp?.Invoke(manager);
                });
            ApplicationManager.Instance.LoadScene("GameLevel", 0, -1);
            EngineTest.RunUntil(() => manager != null && manager.HasStartedRunning, 300);
            return manager;
        }

        /// <summary>
        /// Kills <paramref name="victim"/> with a hit of <paramref name="source"/> by <paramref name="attacker"/>.
        /// </summary>
        protected static void Kill(WorldObject victim, WorldObject attacker, DamageInfo.DamageSource source = DamageInfo.DamageSource.None)
        {
            DamageInfo info = Arena.Damage(100f);
            info.Source = source;
            victim.GetComponent<HealthUser>().Health.TakeDamage(new Damage(info, victim.Root.TopDownPosition, default, new DamageOwner(attacker)));
        }
    }
}
