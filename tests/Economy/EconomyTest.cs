/*
 * Sets up a small game for the economy tests. A test may edit the reward assets and lists held in
 * its fields before calling Start. Start registers BuildSingletons as the builder of the
 * Singletons scene, which copies those assets into the item, reward and quest libraries. Start
 * then picks save slot 0, creates the primary player and calls LoadLevel, which loads Town through
 * the app and keeps the hero that the level manager built by BuildLevel spawns. After Start, the
 * currency, gear and achievement properties read the live singletons. Dispose destroys the primary
 * player and clears the singleton-scene flag.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelbeTiaGames.Tests.Economy
{
    /// <summary>
    /// Base of the economy tests: the reward assets of a small game, put into the item, reward and quest libraries
    /// of the host's "Singletons" scene beside its currencies, gold card and achievements, the primary player with
    /// their user, and the hero spawned with the current save's inventory, as a level spawns it.
    /// </summary>
    public abstract class EconomyTest : EngineTest
    {
        /// <summary>
        /// Adds 2 to the hero's maximum health.
        /// </summary>
        protected readonly Patch HealthPatch = Objects.Asset<Patch>("MaxHealthPatch").Set("healthToAdd", 2);
        /// <summary>
        /// Takes 2 × 1 cells of the patch grid; the big patch below takes 2 × 2.
        /// </summary>
        protected readonly Patch WidePatch = Objects.Asset<Patch>("WidePatch").Set("patchSize", new Vector2Int(2, 1));
        protected readonly Patch BigPatch = Objects.Asset<Patch>("BigPatch").Set("patchSize", new Vector2Int(2, 2));
        protected readonly GunData Gun = Objects.Asset<GunData>("Crossbow");
        protected readonly Part Cog = Objects.Asset<Part>("Cog");
        protected readonly DungeonKey Key = Objects.Asset<DungeonKey>("VaultKey");
        /// <summary>
        /// Starts with 3 uses.
        /// </summary>
        protected readonly WidgetData Bomb = Objects.Asset<WidgetData>("Bomb").Set("initialNumUses", 3);
        protected readonly RewardSourceID ChestSource = Objects.Asset<RewardSourceID>("ChestSource");
        /// <summary>
        /// Given to the quest library by BuildSingletons, so quests added before Start are in it.
        /// </summary>
        protected readonly List<Quest> Quests = new List<Quest>();
        /// <summary>
        /// BuildSingletons copies this list into an array with ToArray. Patches added after the
        /// Singletons scene is built never reach the library.
        /// </summary>
        protected readonly List<Patch> Patches = new List<Patch>();
        /// <summary>
        /// Set as the global reward table's entries by BuildSingletons; AddRewardSource appends to
        /// it.
        /// </summary>
        protected readonly List<RewardTable.RewardEntry> RewardEntries = new List<RewardTable.RewardEntry>();

        protected EconomyTest()
        {
            // Each test instance starts with the three sample patches; a subclass can add more
            // before Start.
            this.Patches.AddRange(new[] { this.HealthPatch, this.WidePatch, this.BigPatch });
        }

        /// <summary>
        /// These library properties read the ItemLibrary singleton, so they only work once Start
        /// has loaded the Singletons scene.
        /// </summary>
        protected Currency Scrap
        {
            get { return ItemLibrary.Instance.Currencies.Scrap; }
        }

        protected Currency Sparklite
        {
            get { return ItemLibrary.Instance.Currencies.SparkliteChunk; }
        }

        protected Currency Shiny
        {
            get { return ItemLibrary.Instance.Currencies.ShinyPiece; }
        }

        protected Patch EmptyPatch
        {
            get { return ItemLibrary.Instance.EmptyPatch; }
        }

        protected Gear GoldCard
        {
            // The first gear in the library's list; the inventing tests use it as the gold card.
            get { return ItemLibrary.Instance.AllGearDatas[0]; }
        }

        /// <summary>
        /// The achievement and stat properties read the running app's global achievement data, so a
        /// test that sets a field on that data after Start sees the new value here.
        /// </summary>
        protected UserAchievement GoldCardAchievement
        {
            get { return this.App.GlobalAchievementData.MontyAchievementData.GoldCardAchievement; }
        }

        protected UserAchievement InventAllAchievement
        {
            get { return this.App.GlobalAchievementData.InventionAchievementData.InventAllInventionsAchievement; }
        }

        protected UserAchievement InventOneAchievement
        {
            get { return this.App.GlobalAchievementData.InventionAchievementData.InventAnInventionAchievement; }
        }

        protected UserAchievement LotOfScrapAchievement
        {
            get { return this.App.GlobalAchievementData.CurrencyCollectionAchievementData.GetALotOfScrapInRunAchievement; }
        }

        protected UserStat SparkliteStat
        {
            get { return this.App.GlobalAchievementData.CurrencyCollectionAchievementData.CollectSparkliteStat; }
        }

        protected ApplicationManager App
        {
            get { return ApplicationManager.Instance; }
        }

        protected SaveGameData Save
        {
            get { return ApplicationManager.Instance.CurrentSaveGameData; }
        }

        /// <summary>
        /// Belongs to the primary player that Start creates with Player.CreateDefault; any use
        /// before Start has no player to read from.
        /// </summary>
        protected UserAchievements Achievements
        {
            get { return Player.Primary.User.Achievements; }
        }

        /// <summary>The hero spawned by <see cref="Start"/>.</summary>
        protected Hero Hero { get; private set; }

        protected InventoryUser HeroInventoryUser
        {
            get { return this.Hero.GetComponent<InventoryUser>(); }
        }

        /// <summary>
        /// The spawned hero's inventory, filled from the current save when LoadLevel spawns the
        /// hero.
        /// </summary>
        protected Inventory Inventory
        {
            get { return this.Hero.Inventory; }
        }

        /// <summary>
        /// The file of save slot 0.
        /// </summary>
        protected static string SlotFile
        {
            // Slot 0 is the slot Start picks, so this is the file the current game is saved to.
            get { return System.IO.Path.Combine(Application.persistentDataPath, "SaveGame0.json"); }
        }

        /// <summary>
        /// Rewrites the file of save slot 0, as an older build of the game would have written it.
        /// </summary>
        protected static void EditSlotFile(Action<System.Text.Json.Nodes.JsonNode> edit)
        {
            // Parses the whole file, lets the callback change the node tree in place, then writes
            // the whole tree back over the file.
            var json = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(SlotFile));
            edit(json);
            System.IO.File.WriteAllText(SlotFile, json.ToJsonString());
        }

        /// <summary>
        /// Returns the source it was given, so the call can be used where the source itself is
        /// needed.
        /// </summary>
        protected RewardSourceID AddRewardSource(RewardSourceID source, Reward reward)
        {
            this.RewardEntries.Add(new RewardTable.RewardEntry { SourceID = source, Reward = reward });
            return source;
        }

        /// <summary>
        /// A pickup that goes to the hero once it lands.
        /// </summary>
        protected static T PickupOf<T>(string name)
            where T : PickupInfo
        {
            // The anim template is an asset named after the pickup: "Scrap" gets "ScrapAnims".
            return Objects.Asset<T>(name).Set("autoAcquire", true).Set("animTemplate", Objects.Asset<AnimTemplate>(name + "Anims"));
        }

        /// <summary>
        /// Loads the "Singletons" scene as the game does at start, picks save slot 0, creates the primary
        /// player (clearing the achievements the platform recorded for them) and loads the level.
        /// </summary>
        protected void Start()
        {
            // With 0.1 s per frame, the 200-frame limit in LoadLevel allows 20 seconds of game
            // time.
            EngineLoop.FrameDeltaTime = 0.1f;
            // The builder is registered before the scene loads; the frame that follows lets the
            // new objects run their first update.
            Objects.RegisterScene("Singletons", this.BuildSingletons);
            SceneManager.LoadScene("Singletons");
            EngineLoop.RunFrame();
            // Set by hand once the scene is up; Dispose sets it back to false.
            LevelManager.IsSingletonSceneLoaded = true;
            // The slot is chosen before the level loads, because the hero is spawned with the
            // current save's inventory.
            SaveGameManager.Instance.SetCurrentGameIndex(0);

            Player.CreateDefault();
            // Each test starts with no achievements awarded to the user, whatever earlier tests
            // awarded.
            this.Achievements.ResetAll();
            this.LoadLevel();
        }

        /// <summary>
        /// Loads the level "Town" (again) as the game loads a level, which spawns the hero with the current
        /// save's inventory; runs it until its level manager is running.
        /// </summary>
        protected void LoadLevel()
        {
            GameLevelManager level = null;
            // The builder stores the level manager it returns in level, so the wait below can
            // watch it.
            Objects.RegisterScene("Town", () => level = this.BuildLevel());
            this.App.LoadScene("Town", 0, -1);
            // Runs at most 200 frames, until the level manager exists and has started running;
            // only then has it spawned the hero.
            RunUntil(() => level != null && level.HasStartedRunning, 200);
            this.Hero = level.LastSpawnedHero;
        }

        /// <summary>
        /// Fills the level scene being built: its level manager, with one room.
        /// </summary>
        protected virtual GameLevelManager BuildLevel()
        {
            GameObject level = new GameObject("Level");
            Zone zone = level.AddComponent<Zone>();
            Room room = new GameObject("Room").AddComponent<Room>();
            // One room, with one height map of the standard room size, no weather and null as the
            // last argument.
            zone.SetUpInEditor(new[] { room }, new List<CompiledHeightMarkupMap> { new CompiledHeightMarkupMap(Room.StandardSize) }, WeatherID.None, null);
            Node spawnPoint = new GameObject("SpawnPoint").AddComponent<Node>();
            // The hero spawns at (100, 100).
            spawnPoint.transform.position = new Vector3(100f, 100f);
            return level.AddComponent<GameLevelManager>()
                .Set("heroPrefab", HeroPrefab())
                .Set("companionPrefab", Objects.Prefab("Companion", go => go.AddComponent<Companion>()).GetComponent<Companion>())
                .Set("zone", zone)
                .Set("spawnPoint", spawnPoint)
                .Set("gameOverUIDialogPrefab", Objects.Prefab("GameOver", go => go.AddComponent<UIDialog>()).GetComponent<UIDialog>());
        }

        public override void Dispose()
        {
            // The null check covers tests that never called Start and so never created a primary
            // player.
            Player.Primary?.Destroy();
            LevelManager.IsSingletonSceneLoaded = false;
            base.Dispose();
        }

        /// <summary>
        /// Builds the hero with the components its economy needs: a collider child "Body" as its
        /// physics transform, 5 energy, 10 maximum health and the Player team. One reticle serves
        /// all three guns, and one light prefab is used for both lights.
        /// </summary>
        private static Hero HeroPrefab()
        {
            return Objects.Prefab(
                "Hero",
                go =>
                {
                    go.AddComponent<Node>();
                    go.AddComponent<Animator>();
                    Objects.Add<Node>(go, "FX1").Set("nodeID", NodeID.FX1);
                    go.AddComponent<TeamUser>().Set("team", Team.Player);
                    go.AddComponent<Rigidbody2D>();
                    go.AddComponent<BipedController2D>().Set("physicsTransform", Objects.Add<CircleCollider2D>(go, "Body").transform);
                    go.AddComponent<EnergyUser>().Set("energy", new Energy(5));
                    go.AddComponent<InventoryPlayerUser>();
                    go.AddComponent<InteractableUser>();
                    Objects.Add<SpriteRenderer>(go, "Sprites");
                    ReticleFX reticle = Objects.Add<PlasmaGunReticleFX>(go, "Reticle")
                        .Set("arrowSpriteRender", Objects.Add<SpriteRenderer>(go, "Arrow"))
                        .Set("dotOneSpriteRender", Objects.Add<SpriteRenderer>(go, "DotOne"))
                        .Set("dotTwoSpriteRender", Objects.Add<SpriteRenderer>(go, "DotTwo"));
                    LightMapLight light = Objects.Prefab("Light", l => l.AddComponent<SpriteRenderer>().gameObject.AddComponent<LightMapLight>()).GetComponent<LightMapLight>();
                    go.AddComponent<Hero>()
                        .Set("landingFXPrefab", Objects.Prefab("LandingFX", fx => fx.AddComponent<Node>().gameObject.AddComponent<FX>()).GetComponent<FX>())
                        .Set("humanBrain", Objects.Prefab("Brain", b => b.AddComponent<BrainHumanHero>()).GetComponent<Brain>())
                        .Set("healthConfig", Objects.Asset<HealthConfig>("Hero").Set("maxHealth", 10).Set("healthUserID", "Hero"))
                        .Set("lightPrefabDefault", light)
                        .Set("lightPrefabSparkLight", light)
                        .Set("peaShooterReticleFX", reticle)
                        .Set("plasmaGunReticleFX", reticle)
                        .Set("lightningGunReticleFX", reticle)
                        .Set("currentAnimTemplate", HeroAnims())
                        .Set("cheerItemFX", Objects.Prefab("ItemAcquiredFX", fx => fx.AddComponent<Node>().gameObject.AddComponent<ItemAcquiredFX>().Set("itemSpriteRenderer", fx.AddComponent<SpriteRenderer>())).GetComponent<ItemAcquiredFX>());
                }).GetComponent<Hero>();
        }

        /// <summary>
        /// The hero's animations this economy needs: the cheer on acquiring something new.
        /// </summary>
        private static AnimTemplate HeroAnims()
        {
            // Registers the hero's animation IDs, then maps the two cheer states both to labels in
            // the template and to states of a generated controller.
            AnimTemplate template = Objects.Asset<AnimTemplate>("HeroAnims");
            template.AddAnimationSet(typeof(Hero.AnimID));
            var controller = new RuntimeAnimatorController();
            foreach (string state in new[] { "EmoteCheerStart", "EmoteCheerLoop" })
            {
                template.AssignAnimToBestLabel(Objects.Asset<Anim>(state).Set("animatorState", state));
                // Each state lasts 0.3 s. A state loops only if its name ends in "Loop":
                // EmoteCheerLoop loops and EmoteCheerStart plays once.
                controller.AddState(state, 0.3f, state.EndsWith("Loop"));
            }

            return template.Set("generatedController", controller);
        }

        private void BuildSingletons()
        {
            // The host's own singleton objects are built first, so the library and app found below
            // already exist.
            StartScenes.BuildSingletons();
            ItemLibrary library = UnityEngine.Object.FindObjectOfType<ItemLibrary>();
            // The crossbow costs 10 scrap to prototype and 1 cog plus 10 shiny pieces to invent.
            this.Gun.Set("prototypeCost", new List<CurrencyAmount> { new CurrencyAmount(library.Currencies.Scrap, 10) })
                .Set("inventPartCost", new List<Part> { this.Cog })
                .Set("inventCurrencyCost", new List<CurrencyAmount> { new CurrencyAmount(library.Currencies.ShinyPiece, 10) });
            UnityEngine.Object.FindObjectOfType<ApplicationManager>().GlobalRewardTable.Set("entries", this.RewardEntries);
            library.Set("patches", this.Patches.ToArray())
                .Set("widgets", new[] { this.Bomb })
                .Set("otherRewards", new Reward[] { this.Gun, this.Cog, this.Key });
            UnityEngine.Object.FindObjectOfType<QuestLibrary>().Set("allQuests", this.Quests);
        }

        /// <summary>
        /// Hands every message it receives to a callback.
        /// </summary>
        protected sealed class Listener : MelbeTiaGames.StateMachine.IMessageReceiver
        {
            /// <summary>
            /// Receives each message boxed as an object, since the message is a struct.
            /// </summary>
            private readonly Action<object> received;

            public Listener(Action<object> received)
            {
                this.received = received;
            }

            public void SendMsg<T>(T msg) where T : struct
            {
                this.received(msg);
            }
        }
    }
}
