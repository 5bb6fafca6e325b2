/*
 * Builds boss rooms from the Arena helpers and checks how ScubaTitan and Baron parts behave under
 * simulated frames. Each test builds its prefabs first, and those that need a level then call
 * Arena.Level. The furnish callback runs while the Arena scene is built, and it fills the locals
 * the test reads after Level returns. Frames then advance through EngineLoop. The tests assert on
 * state names, save data, positions, tilemap colour and EngineLoop.Exceptions, which must stay
 * empty.
 */
using System.Collections.Generic;
using MelbeTiaGames.Host;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 25: bosses.
    /// </summary>
    public class BossTests : ArenaTest
    {
        /// <summary>
        /// The arena's room is the ScubaTitan's boss room: entering it begins the boss encounter, the titan
        /// waits in its intro with its lasers sunk. Killed, it dies without a hit reaction, the encounter
        /// succeeds and plays its finish cinematic, which blows the boss up, records the swamp's boss as
        /// defeated and unlocks the companion; the exit door, not yet in play, stays shut.
        /// </summary>
        [Fact]
        public void KillingTheBossWinsItsEncounter()
        {
            // At 0.05 s a frame, 20 frames make one second, so the 1 s Dead animation spans 20
            // frames.
            EngineLoop.FrameDeltaTime = 0.05f;
            // The prefab must exist before the level is built, because furnish instantiates it.
            // Its 6 health matches the single 6-point hit dealt below, so that one hit kills it.
            ScubaTitan titanPrefab = Arena.Prefab<ScubaTitan>("ScubaTitan", Team.Badguys, titan => titan
                .Set("healthConfig", Arena.Health(6, "ScubaTitan"))
                .Set("aiBrain", Arena.Brain<BrainAIScubaTitan>("ScubaTitanBrain"))
                .Set("isAIControlled", true)
                .Set("autoDestroyAfterDeath", false)
                .Set("currentAnimTemplate", Arena.Anims((Character.AnimID.Dead, 1f, true)))
                .Set("laserHelperPrefab", BossTests.LaserHelper())
                .Set("pinkBlobPrefab", Arena.Projectile<Projectile>("PinkBlob", 1f))
                .Set("enemyPrefab", Arena.Prefab<JetpackGremlin>("Gremlin", Team.Badguys)));
            // These are assigned inside furnish, so they are only non-null after Arena.Level
            // returns.
            ScubaTitan boss = null;
            ScubaTitanBossEncounter encounter = null;
            GameObject door = null;
            Arena.Level(Arena.Hero(), furnish: room =>
            {
                // The titan is placed at (240, 200), above the spawn point at the room centre
                // (240, 135). Passing true to SetParent keeps that world position under the room.
                boss = Object.Instantiate(titanPrefab.gameObject, new Vector3(240f, 200f, 0f), Quaternion.identity).GetComponent<ScubaTitan>();
                boss.transform.SetParent(room.transform, true);
                BossFinishCinematicForest finish = new GameObject("FinishCinematic").AddComponent<BossFinishCinematicForest>()
                    .Set("bossExplosionFX", Arena.Fx("Explosion"))
                    .Set("beatBossStinger", Objects.Asset<SoundEffect>("BeatBossStinger"));
                // The door starts inactive, so it is not in play. The encounter still holds its
                // DoorInteractable.
                door = new GameObject("ExitDoor", typeof(Node), typeof(Door), typeof(CinematicInteractable));
                door.SetActive(false);
                encounter = room.gameObject.AddComponent<ScubaTitanBossEncounter>()
                    .Set("boss", boss)
                    .Set("bossBiome", BiomeID.Swamp)
                    .Set("bossFinishCinematic", finish)
                    .Set("doorToSparkliteCoreRoom", door.AddComponent<DoorInteractable>());
                // The boss and the encounter refer to each other, so this link can only be set
                // once the encounter exists.
                boss.Set("bossEncounter", encounter);
            });
            RunUntil(() => encounter.IsStarted, 10);
            // Ten more frames (0.5 s) pass before the check. Contains accepts any state name that
            // includes "BossIntro".
            EngineLoop.RunFrames(10);
            Assert.Contains("BossIntro", Arena.State(boss));

            // The damage goes straight to the health component at the boss's own position, with no
            // attack collision involved.
            boss.HealthUser.Health.TakeDamage(new Damage(Arena.Damage(6f, DamageInfo.HitReaction.Knockback), boss.Root.TopDownPosition));
            RunUntil(() => encounter.IsSuccess, 20);
            // 40 frames give the encounter 2 s to move past its success.
            EngineLoop.RunFrames(40);
            Assert.NotNull(boss);
            RunUntil(() => boss == null, 200);
            // The save data is read from the application manager only after the boss is gone.
            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            RunUntil(() => save.IsBossDefeatedForBiome(BiomeID.Swamp), 200);
            Assert.True(save.HasUnlockedCompanion);
            Assert.Equal(GameEndScenario.BossKilled, save.GameEndScenario);
            EngineLoop.RunFrames(40);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A Baron attack point takes its lightning markers' positions, farthest first, when it wakes: a 5 x 5 grid
        /// of 24 markers around it (many at equal distances) gives 24 positions, the farthest corner first and a
        /// nearest neighbour last.
        /// </summary>
        [Fact]
        public void BaronAttackPointOrdersItsLightningMarkersFarthestFirst()
        {
            // This prefab is built without a level. The loops place markers on a 5 x 5 grid at
            // 16-unit spacing and skip the centre, giving 24 markers.
            GameObject prefab = Objects.Prefab("BaronAttackPoint", go =>
            {
                go.AddComponent<Node>();
                for (int x = -2; x <= 2; x++)
                {
                    for (int y = -2; y <= 2; y++)
                    {
                        if (x != 0 || y != 0)
                        {
                            GameObject marker = Objects.Child(go, "Marker" + x + y, typeof(Node), typeof(SpriteRenderer), typeof(BaronLightningMarker));
                            marker.transform.localPosition = new Vector3(x * 16f, y * 16f, 0f);
                        }
                    }
                }

                go.AddComponent<BaronAttackPoint>();
            });

            // The positions are read straight after instantiating at (240, 135), with no frames
            // run. The four farthest markers are the corners at (±32, ±32), about 45.25 away.
            // Because they tie, the test checks only that the first one has |dx| = 32.
            BaronAttackPoint point = Object.Instantiate(prefab, new Vector3(240f, 135f, 0f), Quaternion.identity).GetComponent<BaronAttackPoint>();
            Assert.Empty(EngineLoop.Exceptions);
            Assert.Equal(24, point.LightningRainPositions.Length);
            Assert.Equal(32f, Mathf.Abs(point.LightningRainPositions[0].WorldSpaceVector.x - 240f));
            // The four nearest markers sit 16 away at (0, ±16) and (±16, 0). The final argument
            // compares to 3 decimal places.
            Assert.Equal(16f, (point.LightningRainPositions[23].WorldSpaceVector - new Vector3(240f, 135f, 0f)).magnitude, 3);
        }

        /// <summary>
        /// A Baron boss platform spawns its wave of enemies at its mini seal switches; its victory (the seal switch
        /// stepped on) kills every enemy still standing: all four, without corpses, are gone.
        /// </summary>
        [Fact]
        public void BaronBossPlatformVictoryKillsEveryEnemyItSpawned()
        {
            EngineLoop.FrameDeltaTime = 0.05f;
            // The grunt prefab has 3 health. It is the only entry in the platform's spawn pool.
            Grunt grunt = Arena.Grunt("Grunt", Team.Badguys, 3);
            BaronBossPlatform platform = null;
            Arena.Level(Arena.Hero(), furnish: room =>
            {
                GameObject go = Objects.Child(room.gameObject, "BaronBossPlatform", typeof(Node));
                GameObject trigger = Objects.Child(go, "StepTrigger", typeof(BoxCollider2D), typeof(MelbeTiaGames.Tools.Trigger));
                StepSwitch sealSwitch = Objects.Child(go, "SealSwitch", typeof(Node), typeof(SpriteRenderer)).AddComponent<StepSwitch>().Set("stepTrigger", trigger.GetComponent<MelbeTiaGames.Tools.Trigger>());
                OnOffSwitch[] miniSwitches = new OnOffSwitch[2];
                for (int i = 0; i < miniSwitches.Length; i++)
                {
                    GameObject mini = Objects.Child(go, "MiniSwitch" + i, typeof(Node));
                    // The mini switches sit at x = 160 and x = 320, both at y = 100.
                    mini.transform.position = new Vector3(160f + (160f * i), 100f, 0f);
                    miniSwitches[i] = mini.AddComponent<OnOffSwitch>();
                }

                platform = go.AddComponent<BaronBossPlatform>()
                    .Set("vaultSealStepSwitch", sealSwitch)
                    .Set("miniSealSwitches", miniSwitches)
                    .Set("spawnPool", new Fighter[] { grunt });
            });
            // This holds a reference to the platform's own list, so it grows as enemies spawn.
            List<Fighter> spawned = platform.Get<List<Fighter>>("spawnedEnemies");
            RunUntil(() => spawned.Count >= 4, 400);
            // A copy is taken so the later check covers exactly these enemies, whatever cleanup
            // does to the platform's list.
            List<Fighter> enemies = new List<Fighter>(spawned);

            // This is called directly rather than by stepping on the seal switch.
            platform.CleanUpForPlatformVictory();
            EngineLoop.RunFrames(2);
            // A destroyed object compares equal to null. For any survivor, the failure message
            // names its current state.
            Assert.All(enemies, enemy => Assert.True(enemy == null, "still standing: " + Arena.State(enemy)));
        }

        /// <summary>
        /// The titan turns its acid floor off while the floor is still fading in: the fade in is stopped and the
        /// floor fades out to clear.
        /// </summary>
        [Fact]
        public void AcidTurnedOffWhileFadingInFadesOut()
        {
            EngineLoop.FrameDeltaTime = 0.05f;
            // This is a minimal titan with no brain and no animations; only the health and laser
            // helper that the encounter needs.
            ScubaTitan titanPrefab = Arena.Prefab<ScubaTitan>("ScubaTitan", Team.Badguys, titan => titan
                .Set("healthConfig", Arena.Health(6, "ScubaTitan"))
                .Set("laserHelperPrefab", BossTests.LaserHelper()));
            ScubaTitan boss = null;
            ScubaTitanBossEncounter encounter = null;
            Tilemap acid = null;
            Arena.Level(Arena.Hero(), furnish: room =>
            {
                boss = Object.Instantiate(titanPrefab.gameObject, new Vector3(240f, 200f, 0f), Quaternion.identity).GetComponent<ScubaTitan>();
                boss.transform.SetParent(room.transform, true);
                acid = new GameObject("Acid", typeof(Tilemap)).GetComponent<Tilemap>();
                // The encounter is given the single acid tilemap, whose colour is checked at the
                // end.
                encounter = room.gameObject.AddComponent<ScubaTitanBossEncounter>().Set("boss", boss).SetItems("acidTilemaps", acid)
                    .Set("bossFinishCinematic", new GameObject("FinishCinematic").AddComponent<BossFinishCinematicForest>());
                boss.Set("bossEncounter", encounter);
            });
            RunUntil(() => encounter.IsStarted, 10);

            boss.SendMsg(new ScubaTitan.Messages.TurnAcidOn());
            // Five frames (0.25 s) leave the fade-in still running when acid is turned off.
            EngineLoop.RunFrames(5);
            boss.SendMsg(new ScubaTitan.Messages.TurnAcidOff());
            // Sixty frames (3 s) allow the fade-out to finish. Color.clear is (0, 0, 0, 0).
            EngineLoop.RunFrames(60);
            Assert.Equal(Color.clear, acid.color);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The titan's laser helper: four laser sources around a pivot.
        /// </summary>
        private static ScubaTitanLaserHelper LaserHelper()
        {
            ScubaTitanLaserHelper helper = null;
            Objects.Prefab("LaserHelper", go =>
            {
                go.AddComponent<Node>();
                helper = go.AddComponent<ScubaTitanLaserHelper>().Filled();
                helper.mainPivotNode = Arena.Node(go, NodeID.Pivot45);
                // laserSources is fetched as an object, and its fields are then set by name. For
                // example, the corner "UR" fills LaserSourcesUR.
                object sources = helper.Get<object>("laserSources");
                foreach (string corner in new[] { "UR", "DR", "DL", "UL" })
                {
                    GameObject source = new GameObject("Laser" + corner, typeof(Node));
                    source.transform.SetParent(go.transform, false);
                    ScubaTitanLaserSource laser = source.AddComponent<ScubaTitanLaserSource>();
                    laser.SpawnNode = Arena.Node(source, NodeID.FX0);
                    // Each source pivots on its own root, while its spawn node is a child FX0
                    // node.
                    laser.PivotNode = laser.Root;
                    sources.Set("LaserSources" + corner, laser);
                }
            });
            return helper;
        }
    }
}
