using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace MelbeTiaGames.Tests.Town
{
    /// <summary>
    /// Job 5: the tutorial, TutorialLevelManager (the crash site, the vault and the digsite door) and
    /// GyroTutorialManager (the airship: intro, sludges, nail, hints, abandoning ship).
    /// </summary>
    public class TutorialTests : ArenaTest
    {
        private readonly SaveGameKey maydayHeard = SaveGameKey.Create("Mayday");
        private readonly SaveGameKey hammerHinted = SaveGameKey.Create("HammerHint");
        private readonly SaveGameKey dashHinted = SaveGameKey.Create("DashHint");
        private readonly RumbleInfo rumbleLoop = Objects.Asset<RumbleInfo>("EngineRumble");

        /// <summary>
        /// The tutorial saves the crash landing as soon as it runs and starts its wreck's radio; using the digsite's
        /// door saves that step before it leads to the digsite.
        /// </summary>
        [Fact]
        public void CrashLandingAndTheDigsiteDoorAreSavedAsTheyHappen()
        {
            TutorialLevelManager tutorial = this.LoadTutorial();
            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            SaveGameKeyLibrary keys = SaveGameKeyLibrary.Instance;
            Assert.True(save.TutorialProgress.GetBool(keys.HasCrashLandedInTutorial));
            Assert.Contains(keys.HasCrashLandedInTutorial.Key, File.ReadAllText(SlotFile()));
            Assert.Equal(100f, tutorial.LastSpawnedHero.transform.position.x);
            RunUntil(() => save.GenericProgression.GetBool(this.maydayHeard), 400);

            Objects.RegisterScene("DigsiteFoothills", () => new GameObject("Digsite"));
            this.HeroInteractableUser.StartUsingInteractableWhenAble(tutorial.Get<DoorInteractable>("digsiteExteriorDoor"));
            RunUntil(() => SceneManager.GetSceneByName("DigsiteFoothills").isLoaded);
            Assert.True(save.TutorialProgress.GetBool(keys.HasEnteredDigsiteInTutorial));
            Assert.Contains(keys.HasEnteredDigsiteInTutorial.Key, File.ReadAllText(SlotFile()));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Leaving the vault by its exterior door saves that step, so that reloading the tutorial starts the hero at
        /// the checkpoint past the vault; the checkpoint asked for goes back to the first.
        /// </summary>
        [Fact]
        public void LeavingTheVaultMakesTheNextLoadStartPastIt()
        {
            TutorialLevelManager tutorial = this.LoadTutorial();
            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            Assert.False(save.TutorialProgress.GetBool(SaveGameKeyLibrary.Instance.HasLeftVaultInTutorial));

            this.HeroInteractableUser.StartUsingInteractableWhenAble(tutorial.Get<DoorInteractable>("vaultExitExteriorDoor"));
            RunUntil(() => LevelManager.Instance != tutorial && LevelManager.Instance.HasStartedRunning);
            Assert.True(save.TutorialProgress.GetBool(SaveGameKeyLibrary.Instance.HasLeftVaultInTutorial));
            Assert.Equal(300f, ((GameLevelManager)LevelManager.Instance).LastSpawnedHero.transform.position.x);
            Assert.Equal(0, ApplicationManager.Instance.DesiredCheckpointIndex);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The airship protects the hero (invincible, endless energy) and plays its intro; only once the intro is over
        /// and every sludge is dead does the nail cinematic start, with the rumble loop (a copy of its asset) shaking
        /// the screen; after it the companion shouts the hammer hint every few seconds until the nail is hammered.
        /// </summary>
        [Fact]
        public void NailCinematicWaitsForTheIntroAndTheSludgesThenTheHammerHintRepeatsUntilHammered()
        {
            EngineLoop.FrameDeltaTime = 0.1f;
            GyroTutorialManager gyro = this.LoadGyro(out Grunt[] sludges);
            Hero hero = gyro.LastSpawnedHero;
            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            Assert.Equal((true, true, true), (Cinematic(gyro, "introCinematic").IsRunning, hero.HealthUser.Health.IsInvincible, hero.GetComponent<EnergyUser>().Energy.Cheats.InfiniteEnergy));

            Kill(sludges[0]);
            RunUntil(() => !Cinematic(gyro, "introCinematic").IsRunning, 30);
            EngineLoop.RunFrames(10);
            Assert.False(Cinematic(gyro, "nailCinematic").IsRunning);
            Kill(sludges[1]);
            RunUntil(() => Cinematic(gyro, "nailCinematic").IsRunning, 30);
            RumbleInfo rumble = gyro.Get<RumbleSource>("rumbleLoopSource").Info;
            Assert.NotSame(this.rumbleLoop, rumble);
            Assert.Equal(new Vector2(1f, 1f), rumble.RumbleSettings.ScreenShake.Strength);

            RunUntil(() => !Cinematic(gyro, "nailCinematic").IsRunning, 30);
            EngineLoop.RunFrames(45);
            Assert.False(save.GenericProgression.GetBool(this.hammerHinted));
            RunUntil(() => save.GenericProgression.GetBool(this.hammerHinted), 10);
            save.GenericProgression.SetBool(this.hammerHinted, false);
            RunUntil(() => save.GenericProgression.GetBool(this.hammerHinted), 110);

            save.GenericProgression.SetBool(this.hammerHinted, false);
            gyro.Get<OnOffSwitch>("nailToEndHammerShout").SendMsg(new OnOffSwitch.Messages.TurnOn());
            EngineLoop.RunFrames(250);
            Assert.False(save.GenericProgression.GetBool(this.hammerHinted));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The dash hint repeats from the nail's shout until the hero crosses the dash check, which then turns off;
        /// abandoning ship begins once however often it is asked for, and its end waits for that cinematic and for the
        /// hatch button to be off, then shakes harder; the hero leaves the airship healed and without cheats.
        /// </summary>
        [Fact]
        public void DashHintAbandoningShipAndLeavingTheAirship()
        {
            EngineLoop.FrameDeltaTime = 0.1f;
            GyroTutorialManager gyro = this.LoadGyro(out _);
            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            MelbeTiaGames.Tools.Trigger dashCheck = gyro.Get<MelbeTiaGames.Tools.Trigger>("dashCheckTrigger");
            gyro.Get<OnOffSwitch>("nailToStartDashShout").SendMsg(new OnOffSwitch.Messages.TurnOn());
            Assert.True(dashCheck.gameObject.activeSelf);
            RunUntil(() => save.GenericProgression.GetBool(this.dashHinted), 60);
            Collider2D heroBody = gyro.LastSpawnedHero.GetComponentInChildren<Collider2D>();
            typeof(MelbeTiaGames.Tools.Trigger).GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dashCheck, new object[] { heroBody });
            Assert.False(dashCheck.gameObject.activeSelf);
            save.GenericProgression.SetBool(this.dashHinted, false);
            EngineLoop.RunFrames(150);
            Assert.False(save.GenericProgression.GetBool(this.dashHinted));

            OnOffSwitch hatch = gyro.Get<OnOffSwitch>("hatchButton");
            hatch.SendMsg(new OnOffSwitch.Messages.TurnOn());
            gyro.StartAbandonShipBeginCinematic();
            RunUntil(() => !Cinematic(gyro, "abandonBeginCinematic").IsRunning, 20);
            gyro.StartAbandonShipBeginCinematic();
            Assert.False(Cinematic(gyro, "abandonBeginCinematic").IsRunning);
            EngineLoop.RunFrames(10);
            Assert.False(Cinematic(gyro, "abandonEndCinematic").IsRunning);
            hatch.SendMsg(new OnOffSwitch.Messages.TurnOff());
            EngineLoop.RunFrames(3);
            Assert.False(Cinematic(gyro, "abandonEndCinematic").IsRunning);
            RunUntil(() => Cinematic(gyro, "abandonEndCinematic").IsRunning, 5);
            RunUntil(() => !Cinematic(gyro, "abandonEndCinematic").IsRunning, 20);
            Assert.Equal(new Vector2(3f, 3f), gyro.Get<RumbleSource>("rumbleLoopSource").Info.RumbleSettings.ScreenShake.Strength);

            Health health = gyro.LastSpawnedHero.HealthUser.Health;
            Energy energy = gyro.LastSpawnedHero.GetComponent<EnergyUser>().Energy;
            save.SavedHealthPoints.Current = 2;
            Assert.Equal(2, health.CurrentHealth);
            Objects.RegisterScene("Tutorial", () => new GameObject("CrashSite"));
            ApplicationManager.Instance.LoadScene("Tutorial", 0, -1);
            RunUntil(() => SceneManager.GetSceneByName("Tutorial").isLoaded);
            Assert.Equal((10, false, false), (health.CurrentHealth, health.IsInvincible, energy.Cheats.InfiniteEnergy));
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static CinematicManager Cinematic(GyroTutorialManager gyro, string field)
        {
            return gyro.Get<CinematicManager>(field);
        }

        private static void Kill(Grunt sludge)
        {
            sludge.HealthUser.Health.TakeDamage(new Damage(Arena.Damage(5f), sludge.Root.TopDownPosition));
        }

        private GyroTutorialManager LoadGyro(out Grunt[] sludges)
        {
            Grunt[] placed = new Grunt[2];
            GyroTutorialManager level = Load<GyroTutorialManager>("TutorialGyro", gyro =>
            {
                Grunt sludge = Arena.Grunt("Sludge", Team.Badguys, 1);
                for (int i = 0; i < placed.Length; i++)
                {
                    placed[i] = Object.Instantiate(sludge);
                    placed[i].transform.position = new Vector3(300f + (50f * i), 200f);
                }

                GameObject dashCheck = new GameObject("DashCheck", typeof(BoxCollider2D));
                dashCheck.SetActive(false);
                gyro.Set("rumbleLoopSource", new GameObject("RumbleLoop").AddComponent<RumbleSource>().Set("info", this.rumbleLoop))
                    .Set("introCinematic", Timed("Intro", 2f))
                    .Set("nailCinematic", Timed("Nail", 1f))
                    .Set("abandonBeginCinematic", Timed("AbandonShipBegin", 1f))
                    .Set("abandonEndCinematic", Timed("AbandonShipEnd", 1f))
                    .Set("hintForHammer", TownTest.Line("HammerHint"))
                    .Set("hintForDash", TownTest.Line("DashHint"))
                    .Set("nailToEndHammerShout", Switch("NailToEndHammerShout"))
                    .Set("nailToStartDashShout", Switch("NailToStartDashShout"))
                    .Set("hatchButton", Switch("HatchButton"))
                    .Set("dashCheckTrigger", dashCheck.AddComponent<MelbeTiaGames.Tools.Trigger>())
                    .Set("sludges", placed)
                    .Set("alwaysSpawnCompanion", true);
            });
            sludges = placed;
            return level;
        }

        /// <summary>
        /// A cinematic that pans for half a second and holds for the rest of <paramref name="seconds"/>.
        /// </summary>
        private static CinematicManager Timed(string name, float seconds)
        {
            return new GameObject(name).AddComponent<UpgradeTownBuildingCinematic>().Set("panDuration", 0.5f).Set("holdDuration", seconds - 0.5f);
        }

        private static OnOffSwitch Switch(string name)
        {
            return new GameObject(name, typeof(Node)).AddComponent<OnOffSwitch>();
        }

        private static string SlotFile()
        {
            return Path.Combine(Application.persistentDataPath, "SaveGame0.json");
        }

        private InteractableUser HeroInteractableUser
        {
            get { return ((GameLevelManager)LevelManager.Instance).LastSpawnedHero.GetComponent<InteractableUser>(); }
        }

        /// <summary>
        /// Loads "Tutorial": its wreck's radio, a checkpoint past the vault at (300, 100), the vault's exterior door
        /// (back into the tutorial) and the digsite's door.
        /// </summary>
        private TutorialLevelManager LoadTutorial()
        {
            return Load<TutorialLevelManager>("Tutorial", tutorial =>
            {
                Node checkpoint = new GameObject("PastVault", typeof(Node)).GetComponent<Node>();
                checkpoint.transform.position = new Vector3(300f, 100f);
                GameObject wreck = new GameObject("Wreck", typeof(Talker));
                wreck.AddComponent<PeriodicShouter>().SetItems("dialogueNodes", TownTest.Line("Mayday"));
                tutorial.Set("crashWreckage", wreck.AddComponent<CrashWreckage>().Set("radio", wreck.GetComponent<PeriodicShouter>()))
                    .SetItems("checkpoints", Serialized.New(typeof(GameLevelManager), "checkpoints"), Serialized.New(typeof(GameLevelManager), "checkpoints", "spawnPoint", checkpoint))
                    .Set("vaultExitExteriorDoor", Door("VaultExit", "Tutorial"))
                    .Set("digsiteExteriorDoor", Door("DigsiteDoor", "DigsiteFoothills"));
            });
        }

        private static DoorInteractable Door(string name, string scene)
        {
            GameObject door = new GameObject(name, typeof(Node), typeof(BoxCollider2D));
            door.AddComponent<PortalToScene>().SceneToLoad = scene;
            door.AddComponent<Door>().Set("startingState", global::Door.StartState.Open);
            return door.AddComponent<DoorInteractable>().Set("interactTrigger", door.GetComponent<Collider2D>());
        }

        /// <summary>
        /// Starts the game in the combat tests' arena, then loads the scene <paramref name="scene"/> as the game loads a
        /// level: a zone of one room (480 x 270 at the origin), a spawn point at (100, 100) and a level manager
        /// <typeparamref name="T"/> spawning the arena's hero and companion, which <paramref name="furnish"/> sets up;
        /// runs it until it is running.
        /// </summary>
        private static T Load<T>(string scene, Action<T> furnish)
            where T : GameLevelManager
        {
            Arena.Level(Arena.Hero(), Arena.Companion());
            T level = null;
            Objects.RegisterScene(scene, () =>
            {
                GameObject levelObject = new GameObject("LevelManager");
                Zone zone = levelObject.AddComponent<Zone>();
                zone.SetUpInEditor(new[] { new GameObject("Room").AddComponent<Room>() }, new List<CompiledHeightMarkupMap> { new CompiledHeightMarkupMap(Room.StandardSize) }, WeatherID.None, null);
                Node spawn = new GameObject("Spawn", typeof(Node)).GetComponent<Node>();
                spawn.transform.position = new Vector3(100f, 100f, 0f);
                level = levelObject.AddComponent<T>().Set("heroPrefab", Arena.Hero()).Set("companionPrefab", Arena.Companion()).Set("zone", zone).Set("spawnPoint", spawn);
                furnish(level);
            });
            ApplicationManager.Instance.LoadScene(scene, 0, -1);
            RunUntil(() => level != null && level.HasStartedRunning, 200);
            return level;
        }
    }
}
