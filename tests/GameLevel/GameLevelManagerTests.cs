using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Combat;
using Rewired;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.GameLevel
{
    /// <summary>
    /// Job 4: the gameplay level, GameLevelManager.
    /// </summary>
    public class GameLevelManagerTests : GameLevelTest
    {
        /// <summary>
        /// A level loaded through the scene loader spawns the hero at its spawn point for the primary player, with
        /// the companion beside it and the save's inventory, and enters the room holding it (the other one
        /// disabled); walking into the next room enters and enables that one, the game paused while the camera
        /// moves. The hero's kills are counted in the save, those of badguys in the stats too, two hammer kills of
        /// badguys in a row earning their achievement. Leaving writes the inventory back to the save.
        /// </summary>
        [Fact]
        public void LevelSpawnsTheHeroWithItsInventoryEntersRoomsCountsKillsAndSavesOnLeaving()
        {
            Inventory saved = new Inventory();
            saved.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 30));
            Save.SaveInventory(saved);

            GameLevelManager level = Level(Arena.Hero(), Arena.Companion());
            Hero hero = level.LastSpawnedHero;
            Room[] rooms = level.Zone.AllRooms.ToArray();
            Assert.Equal(hero.gameObject, Player.Primary.PlayerObject);
            Assert.Equal(new Vector2(240f, 135f), (Vector2)hero.transform.position);
            Assert.Equal(hero, hero.Companion.Hero);
            Assert.Equal(30, hero.Inventory.GetAmountOfCurrency(this.Scrap));
            Assert.Equal(rooms[0], level.CurrentRoom);
            Assert.Equal(rooms[0], level.StartingRoom);
            Assert.Equal(new[] { true, false }, rooms.Select(r => r.IsEnabled));
            Assert.Contains(ProCamera2D.Instance.CameraTargets, t => t.TargetTransform == CameraManager.Instance.Get<Transform>("targetMarker"));

            hero.GetComponent<BaseController2D>().SnapToPosition(new TopDown2DVector(new Vector2(720f, 135f), 0f));
            EngineLoop.RunFrames(2);
            Assert.Equal(rooms[1], level.CurrentRoom);
            Assert.True(rooms[1].IsEnabled);
            Assert.True(TimeManager.Instance.IsPaused);
            RunUntil(() => !TimeManager.Instance.IsPaused, 30);

            Grunt gruntPrefab = Arena.Grunt("Grunt", Team.Badguys, 3);
            Grunt[] victims = { Arena.Spawn(gruntPrefab, 700f, 100f), Arena.Spawn(gruntPrefab, 700f, 100f), Arena.Spawn(Arena.Grunt("Critter", Team.Neutral, 3), 700f, 100f), Arena.Spawn(gruntPrefab, 700f, 100f), Arena.Spawn(gruntPrefab, 700f, 100f) };
            EngineLoop.RunFrames(2);
            Kill(victims[0], hero, DamageInfo.DamageSource.Hammer);
            Kill(victims[1], hero);
            Kill(victims[2], hero);
            Kill(victims[3], hero, DamageInfo.DamageSource.Hammer);
            Assert.False(Player.Primary.User.Achievements.HasAwarded(this.HammerAchievement));
            Kill(victims[4], hero, DamageInfo.DamageSource.Hammer);
            Assert.Equal(4, Save.GetKillsAgainstEnemy("Grunt"));
            Assert.Equal(1, Save.GetKillsAgainstEnemy("Critter"));
            Assert.Equal(4, PlatformUserService.GetStat(this.DefeatStat.name));
            Assert.True(Player.Primary.User.Achievements.HasAwarded(this.HammerAchievement));

            hero.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 5));
            ApplicationManager.Instance.LoadScene("Elsewhere", 0, -1);
            RunUntil(() => level == null, 300);
            Assert.Equal(35, Save.GetSavedInventory().GetAmountOfCurrency(this.Scrap));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Walking through seven rooms in a row enters each in turn; at most five stay enabled, the ones entered
        /// longest ago disabled first.
        /// </summary>
        [Fact]
        public void WalkingThroughRoomsKeepsTheFiveLastEnabled()
        {
            GameLevelManager level = Level(Arena.Hero(), Arena.Companion(), true, 7);
            Room[] rooms = level.Zone.AllRooms.ToArray();
            for (int i = 1; i < rooms.Length; i++)
            {
                level.LastSpawnedHero.GetComponent<BaseController2D>().SnapToPosition(new TopDown2DVector(new Vector2(480f * i + 240f, 135f), 0f));
                RunUntil(() => level.CurrentRoom == rooms[i] && !TimeManager.Instance.IsPaused, 30);
            }

            Assert.Equal(new[] { false, false, true, true, true, true, true }, rooms.Select(r => r.IsEnabled));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A hero who goes through a doorway with no door to open comes out of the doorway it leads to, in the next
        /// room.
        /// </summary>
        [Fact]
        public void DoorwayWithoutADoorTakesTheHeroToTheNextRoom()
        {
            PortalToPortal there = null;
            PortalToPortal back = null;
            GameLevelManager level = Level(Arena.Hero(), Arena.Companion(), false, 2, manager =>
            {
                there = Doorway(GameObject.Find("Room0"), 400f);
                back = Doorway(GameObject.Find("Room1"), 80f);
                there.DestinationPortal = back;
                back.DestinationPortal = there;
            });
            Hero hero = level.LastSpawnedHero;
            InteractableUser user = hero.GetComponent<InteractableUser>();
            RunUntil(() => !user.IsInteracting, 600);

            user.StartUsingInteractableWhenAble(there.GetComponent<DoorInteractable>());
            RunUntil(() => hero.transform.position.x > 480f && !user.IsInteracting, 900);
            Assert.Equal(level.Zone.AllRooms[1], level.CurrentRoom);
            Assert.Equal(back.EntrySnapPoint.transform.position, hero.transform.position);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A level asked during its setup to start at checkpoint 1 spawns the hero at that checkpoint's spawn point
        /// in its spawn mode, a door left on the checkpoint ignored, enters the room there, and sets the next start
        /// back to checkpoint 0.
        /// </summary>
        [Fact]
        public void CheckpointPicksTheHerosSpawnPointAndModeOnce()
        {
            GameLevelManager level = Level(Arena.Hero(), Arena.Companion(), true, 2, manager =>
            {
                GameObject checkpoint = Objects.Child(null, "Checkpoint", typeof(Node));
                checkpoint.transform.position = new Vector3(600f, 100f, 0f);
                manager.SetItems(
                    "checkpoints",
                    Serialized.New(typeof(GameLevelManager), "checkpoints"),
                    Serialized.New(typeof(GameLevelManager), "checkpoints", "startLocation", GameLevelManager.StartLocation.Room, "spawnPoint", checkpoint.GetComponent<Node>(),
                        "heroSpawnMode", Hero.SpawnMode.TeleportIn, "startingDoor", Objects.Child(null, "StaleDoor").AddComponent<DoorInteractable>()));
                ApplicationManager.Instance.DesiredCheckpointIndex = 1;
            });

            Assert.Equal(new Vector2(600f, 100f), (Vector2)level.LastSpawnedHero.transform.position);
            Assert.Equal(Hero.SpawnMode.TeleportIn, level.LastSpawnedHero.DesiredSpawnMode);
            Assert.Equal(level.Zone.AllRooms[1], level.StartingRoom);
            Assert.Equal(level.Zone.AllRooms[1], level.CurrentRoom);
            Assert.Equal(0, ApplicationManager.Instance.DesiredCheckpointIndex);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A second player joining with their own pad takes over the companion; the next level spawns its companion
        /// for that player, no longer driven by its AI.
        /// </summary>
        [Fact]
        public void CompanionOfALevelLoadedInCoOpObeysTheSecondPlayer()
        {
            Level(Arena.Hero(), Arena.Companion());
            Joystick pad = ReInput.controllers.AddJoystick("SecondPad");
            pad.SetButton(0, true);
            Player second = Player.CreateIfButtonPressed();
            ApplicationManager.Instance.SwitchToCoOp(second);

            GameLevelManager level = Level(Arena.Hero(), Arena.Companion());
            Companion companion = level.LastSpawnedHero.Companion;
            Assert.Same(second, Player.Secondary);
            Assert.Equal(companion.gameObject, second.PlayerObject);
            RunUntil(() => !companion.IsAIControlled, 10);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The companion not yet unlocked stays away. A lethal hit on the hero ends the game: the level turns to GameOver, the save records a death, time
        /// slows, the music stops, the hero is drawn above the lighting, and after the gear fade the game-over
        /// dialog shows.
        /// </summary>
        [Fact]
        public void LethalHitOnTheHeroRunsGameOverToItsDialog()
        {
            GameLevelManager level = Level(Arena.Hero(h => h.Set("landingFXPrefab", Arena.Fx("Dust"))), Arena.Companion(), false, 1);
            Hero hero = level.LastSpawnedHero;
            MusicTrack theme = Objects.Asset<MusicTrack>("Theme");
            MusicManager.Instance.PlayMusic(theme);
            EngineLoop.RunFrame();
            Assert.Null(hero.Companion);

            hero.HealthUser.Health.TakeDamage(new Damage(Arena.Damage(20f), hero.Root.TopDownPosition));
            Assert.EndsWith("GameOver", Arena.State(level));
            Assert.Equal(GameEndScenario.Death, Save.GameEndScenario);
            EngineLoop.RunFrames(2);
            Assert.True(Time.timeScale < 1f);
            Assert.False(MusicManager.Instance.IsPlayingTrack(theme));

            UIDialog dialog = null;
            RunUntil(() => (dialog = Object.FindObjectOfType<UIDialog>()) != null, 600);
            Assert.Equal("GameOverDialog(Clone)", dialog.name);
            Assert.Equal(-1018693681, hero.GetBodySpriteRenderer().sortingLayerID);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A doorway (no door) at <paramref name="x"/>, 135 in <paramref name="room"/>, with its snap and walk points: a
        /// portal to another portal.
        /// </summary>
        private static PortalToPortal Doorway(GameObject room, float x)
        {
            GameObject door = Objects.Child(room, "Doorway", typeof(Node), typeof(PortalToPortal));
            door.transform.localPosition = new Vector3(x, 135f, 0f);
            door.GetComponent<PortalToPortal>().EntrySnapPoint = Arena.Node(door, NodeID.Snap);
            door.AddComponent<DoorInteractable>().Set("enterWalkPoint", Arena.Node(door, NodeID.Attach0)).Set("exitWalkPoint", Arena.Node(door, NodeID.Attach1));
            return door.GetComponent<PortalToPortal>();
        }
    }
}
