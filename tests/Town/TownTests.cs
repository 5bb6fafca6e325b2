using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

using Npc = SaveGameData.NPCProgression.UpgradeableBuildingNPC;

namespace MelbeTiaGames.Tests.Town
{
    /// <summary>
    /// Job 6: the town hub, TownLevelManager, TownUpgrade and the town's interactables.
    /// </summary>
    public class TownTests : TownTest
    {
        /// <summary>
        /// Coming back to town after a death spawns the hero in the med bay, resets the run (health, run scrap, the
        /// twins' countdown, the prototype the hero carried) and saves it with the tutorial marked done, builds the town to its saved upgrade levels,
        /// stocks each med bay shelf from its saved tier (in stock, out of stock until a higher tier is unlocked, sold
        /// out past the table), keeps the locked item shop's stands hidden and shows each
        /// workbench's saved invention.
        /// </summary>
        [Fact]
        public void ReturningAfterDeathResetsTheRunAndRebuildsTheTownFromTheSave()
        {
            this.Start();
            SaveGameData save = this.Save;
            save.GameEndScenario = GameEndScenario.Death;
            save.SavedHealthPoints.Current = 3;
            save.ScrapAcquiredThisRun = 40;
            save.NumDeathsUntilTwinsExplore = 1;
            save.SetQuestProgress(this.TwinIntro, QuestInstance.QuestStatus.Completed);
            save.TownUpgradeLevels[TownUpgrade.ID.MedicalBay] = 2;
            save.SetNextPatchToPutInShopIndex(1, 2);
            save.SetNextPatchToPutInShopIndex(2, 1);
            save.SetWorkbenchRewardAt(this.Gun, 1);
            this.Inventory.AddInvention(this.Gun);
            this.LoadLevel();

            Assert.Equal(this.Props["SpawnMedBay"].transform.position.x, this.Hero.transform.position.x);
            Assert.Equal((10, 0), (save.SavedHealthPoints.Current, save.ScrapAcquiredThisRun));
            Assert.Equal(Invention.Progress.Schematic, this.Inventory.GetInventionProgress(this.Gun));
            Assert.Equal(10, (int)SavedGame()["savedHealthPoints"]["current"]);
            Assert.Equal((false, true), (this.On("Twins"), this.On("TwinsAway")));
            Assert.True(save.TutorialProgress.GetBool(SaveGameKeyLibrary.Instance.HasCompletedTutorial));
            Assert.Equal(
                (false, true, true, false, false),
                (this.On("Rubble"), this.On("MedBay"), this.On("MedBayWing"), this.On("BackpackRack"), this.On("ItemShop")));

            ShopItemInteractable shelf = this.Prop<ShopItemInteractable>("MedBayShelf0");
            Assert.True(shelf.gameObject.activeSelf);
            Assert.Equal((this.HealthPatch, this.Scrap, 10), (shelf.RewardToGive, shelf.InteractCost.Currency, shelf.InteractCost.Amount));
            Assert.Equal((false, this.OutOfStock), this.SoldOutSign("MedBayShelf1"));
            Assert.Equal((false, this.SoldOut), this.SoldOutSign("MedBayShelf2"));
            Assert.False(this.Props["WidgetStand0"].activeInHierarchy);
            InventionMachineInteractable bench = this.Prop<InventionMachineInteractable>("Workbench1");
            Assert.Equal((1, this.Gun, null), (bench.SaveGameWorkbenchIndex, bench.AssignedReward, this.Prop<InventionMachineInteractable>("Workbench0").AssignedReward));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Each visit generates the world again: from a new seed, the world map's progress reset, unless the next
        /// generation is to be skipped, when the last seed is used again and the progress kept.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheNextWorldIsANewOneUnlessItsGenerationIsSkipped(bool skip)
        {
            this.Start();
            SaveGameData save = this.Save;
            (int seed, WorldBlueprint world) = (save.LastWorldSeed, save.CurrentWorldBlueprint);
            save.ShouldSkipNextWorldGen = skip;
            save.HasRevealedStickers = true;
            this.LoadLevel();
            Assert.NotSame(world, save.CurrentWorldBlueprint);
            Assert.Equal((skip, skip), (seed == save.LastWorldSeed, save.HasRevealedStickers));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// How the last run ended picks where the hero appears in town: outside after loading a save, beside Cruz
        /// after coming back with him, in the med bay for any other ending.
        /// </summary>
        [Theory]
        [InlineData(GameEndScenario.SaveLoaded, "SpawnOutside")]
        [InlineData(GameEndScenario.ReturnViaCruz, "SpawnViaCruz")]
        [InlineData((GameEndScenario)9, "SpawnMedBay")]
        public void TheLastRunsEndingPicksWhereTheHeroAppears(GameEndScenario ending, string spawnPoint)
        {
            this.Start();
            this.Save.GameEndScenario = ending;
            this.LoadLevel();
            Assert.Equal(this.Props[spawnPoint].transform.position.x, this.Hero.transform.position.x);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Coming back after beating the foothills boss puts the hero in the crow's nest to the boss victory music,
        /// with its door unlocked and open and Opto moved there from the med bay; Opto's cinematic, once played, is
        /// no longer triggered.
        /// </summary>
        [Fact]
        public void BeatingTheFoothillsBossOpensTheCrowsNest()
        {
            this.Start();
            Assert.Equal((false, true), (this.Prop<Door>("DoorToCrowsNest").IsOpen, this.Prop<Door>("DoorToCrowsNest").IsLocked));
            Assert.Equal((true, false), (this.On("MedBayOpto"), this.On("CrowsNestOpto")));
            this.Save.GameEndScenario = GameEndScenario.BossKilled;
            this.Save.SetBossDefeatedForBiome(BiomeID.Foothills);
            this.Save.GenericProgression.SetBool(this.OptoCinematicPlayed, true);
            this.LoadLevel();

            Assert.Equal(this.Props["SpawnCrowsNest"].transform.position.x, this.Hero.transform.position.x);
            Assert.True(MusicManager.Instance.IsPlayingTrack(this.VictoryMusic));
            Assert.Equal((true, false), (this.Prop<Door>("DoorToCrowsNest").IsOpen, this.Prop<Door>("DoorToCrowsNest").IsLocked));
            Assert.Equal((false, true), (this.On("MedBayOpto"), this.On("CrowsNestOpto")));
            Assert.False(this.Prop<Collider2D>("OptoTrigger").enabled);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The med bay's encounter plays the intro cinematic (and its med tech offers it) until the intro has been
        /// heard, the return cinematic after the first run, and nothing after that.
        /// </summary>
        [Theory]
        [InlineData(false, 0, "IntroToMedBay")]
        [InlineData(true, 1, "ReturnToMedBay")]
        [InlineData(true, 2, null)]
        public void MedBayEncounterPlaysTheIntroThenTheReturnThenNothing(bool heardIntro, int runs, string cinematic)
        {
            this.Start();
            this.Save.GenericProgression.SetBool(this.SpokenIntro, heardIntro);
            this.Save.NumRuns = runs;
            this.LoadLevel();
            Encounter encounter = this.Prop<Encounter>("MedBayEncounter");
            Assert.Equal(cinematic == null ? null : this.Prop<CinematicManager>(cinematic), encounter.CinematicOnBegin);
            Assert.Equal((cinematic != null, !heardIntro), (encounter.enabled, this.Prop<CinematicInteractable>("MedTech").enabled));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The item shop's keeper greets the hero by how far they have got: the first talk before the shop is built
        /// and the later ones until it is, or, once it is, the talk after building it.
        /// </summary>
        [Theory]
        [InlineData(Npc.NotTalkedTo, 0, Npc.TalkedToButNotPurchased, "HawkBefore")]
        [InlineData(Npc.NotTalkedTo, 1, Npc.BuildingPurchased, "HawkAfter")]
        [InlineData(Npc.TalkedToButNotPurchased, 0, Npc.TalkedToButNotPurchased, "HawkDuring")]
        [InlineData(Npc.TalkedToButNotPurchased, 1, Npc.BuildingPurchased, "HawkAfter")]
        [InlineData(Npc.BuildingPurchased, 0, Npc.BuildingPurchased, "HawkAfter")]
        public void ShopKeeperGreetsTheHeroByTheirProgress(Npc progress, int shopLevel, Npc after, string line)
        {
            this.Start();
            this.Save.GenericProgression.HawkProgression = progress;
            this.Save.TownUpgradeLevels[TownUpgrade.ID.ItemShop] = shopLevel;
            this.LoadLevel();
            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(this.Prop<Interactable>("Hawk"));
            RunUntil(() => this.Save.GenericProgression.GetBool(SaveGameKey.Create(line)), 30);
            Assert.Equal(after, this.Save.GenericProgression.HawkProgression);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// An enemy the hero kills in town counts once, in the save's kills of its kind and in the player's stat.
        /// </summary>
        [Fact]
        public void AKillInTownCountsOnce()
        {
            UserStat defeated = Objects.Asset<UserStat>("DefeatAnEnemy");
            this.Start();
            this.App.GlobalAchievementData.Set("defeatAnEnemyStat", defeated).Set("hammerEnemiesConsecutivelyAchievement", Objects.Asset<UserAchievement>("HammerStreak"));
            Grunt critter = Object.Instantiate(Arena.Grunt("Critter", Team.Badguys, 1));
            critter.gameObject.SetActive(false);
            this.Hero.NotificationListeners.SendMessageToAll(new Fighter.Notify.KilledSomething { Victim = critter, Damage = new Damage(Arena.Damage(1f), default), VictimHealthUserID = "Critter" });
            Assert.Equal((1, 1), (this.Save.GetKillsAgainstEnemy("Critter"), PlatformUserService.GetStat(defeated.name)));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The first beat picked up in town plays the beats' intro, which shows it on the band stand; a later one shows
        /// there two seconds after it drops. On the next visit their rocks are gone, whole or just their loot, and the
        /// stand shows both.
        /// </summary>
        [Fact]
        public void BeatsFoundInTownShowOnTheBandStand()
        {
            this.Start();
            this.Prop<LootDropper>("BeatRock1").DropLoot(null);
            BeatsIntroCinematic intro = this.Prop<BeatsIntroCinematic>("BeatsIntro");
            Assert.Equal((true, 1), (intro.IsRunning, intro.CollectedBeatID));
            RunUntil(() => this.On("Drum0"), 60);
            this.Prop<LootDropper>("BeatRock3").DropLoot(null);
            EngineLoop.RunFrames(15);
            Assert.False(this.On("Drum2"));
            RunUntil(() => this.On("Drum2"), 10);

            this.LoadLevel();
            Assert.True(this.Props["BeatRock1"] == null);
            Assert.True(this.Props["BeatRock3"] != null && this.Prop<LootDropper>("BeatRock3") == null);
            Assert.Equal((true, false, true), (this.On("Drum0"), this.On("Drum1"), this.On("Drum2")));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Paying sparklite to the med bay raises its level in the save, widens the hero's patch board at level 3 and
        /// plays the building's cinematic; the town saves on leaving, and its socket, then maxed out, is no longer
        /// usable. The saloon's socket cannot be bought in the demo.
        /// </summary>
        [Fact]
        public void PayingSparkliteUpgradesTheBuildingWhichTheTownSavesOnLeaving()
        {
            this.Start();
            this.Save.TownUpgradeLevels[TownUpgrade.ID.MedicalBay] = 2;
            this.LoadLevel();
            TownBuildingSparkliteInteractable socket = this.Prop<TownBuildingSparkliteInteractable>("MedBaySocket");
            Assert.True(socket.IsUsable());
            Assert.Equal((this.Sparklite, 50, "Upgrade"), (socket.InteractCost.Currency, socket.InteractCost.Amount, socket.InteractPrompt.name));
            Assert.True(this.Prop<TownBuildingSparkliteInteractable>("SaloonSocket").Get<bool>("isUnpurchasable"));
            int boardSize = this.Hero.PatchBoard.Size;

            this.Town.OnSparklitePaidToTown(TownUpgrade.ID.MedicalBay);
            Assert.Equal(3, this.Save.TownUpgradeLevels[TownUpgrade.ID.MedicalBay]);
            Assert.True(this.Hero.PatchBoard.Size > boardSize);
            RunUntil(() => this.Prop<CinematicManager>("UnlockTownBuilding").IsRunning, 2);
            Assert.Equal(2, SavedMedBayLevel());
            Objects.RegisterScene("Elsewhere", () => this.BuildOtherLevel());
            this.App.LoadScene("Elsewhere", 0, -1);
            RunUntil(() => LevelManager.Instance is GameLevelManager level && level.HasStartedRunning && !(level is TownLevelManager));
            Assert.Equal(3, SavedMedBayLevel());

            this.LoadLevel();
            Assert.True(this.On("BackpackRack"));
            Assert.False(this.Prop<TownBuildingSparkliteInteractable>("MedBaySocket").IsUsable());
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The building paid for shows its new level while its cinematic plays.
        /// </summary>
        [Fact]
        public void TheUpgradedBuildingShowsDuringItsCinematic()
        {
            this.Start();
            this.Save.TownUpgradeLevels[TownUpgrade.ID.MedicalBay] = 2;
            this.LoadLevel();
            Assert.False(this.On("BackpackRack"));
            this.Town.OnSparklitePaidToTown(TownUpgrade.ID.MedicalBay);
            RunUntil(() => this.Prop<CinematicManager>("UnlockTownBuilding").IsRunning, 2);
            Assert.True(this.On("BackpackRack"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Buying a med bay patch moves its shelf on a tier: out of stock until the next visit while the shelf has
        /// tiers left, sold out after its last; the next visit restocks it at its next tier.
        /// </summary>
        [Fact]
        public void BuyingAMedBayPatchMovesItsShelfToTheNextTier()
        {
            this.Start();
            this.Buy("MedBayShelf0");
            this.Buy("MedBayShelf2");
            Assert.Equal(new[] { this.HealthPatch, this.BigPatch }, this.Inventory.Patches);
            Assert.Equal((1, 1), (this.Save.GetNextPatchToPutInShop(0), this.Save.GetNextPatchToPutInShop(2)));
            Assert.Equal((false, this.OutOfStock), this.SoldOutSign("MedBayShelf0"));
            Assert.Equal((false, this.SoldOut), this.SoldOutSign("MedBayShelf2"));

            this.LoadLevel();
            ShopItemInteractable shelf = this.Prop<ShopItemInteractable>("MedBayShelf0");
            Assert.Equal((true, this.WidePatch, 20), (shelf.gameObject.activeSelf, shelf.RewardToGive, shelf.InteractCost.Amount));
            Assert.Equal((false, this.SoldOut), this.SoldOutSign("MedBayShelf2"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The unlocked item shop puts a widget on each stand while widgets last and hides the rest; buying one clears
        /// every stand and awards the widget purchase achievement.
        /// </summary>
        [Fact]
        public void ItemShopSellsOneWidgetAVisit()
        {
            UserAchievement purchased = Objects.Asset<UserAchievement>("PurchaseWidget");
            this.Start();
            this.App.GlobalAchievementData.Set("purchaseWidgetAchievement", purchased);
            this.Save.TownUpgradeLevels[TownUpgrade.ID.ItemShop] = 1;
            this.LoadLevel();
            Assert.True(this.On("ItemShop"));
            Assert.Equal((true, this.Bomb), (this.On("WidgetStand0"), this.Prop<ShopItemInteractable>("WidgetStand0").RewardToGive));
            Assert.False(this.On("WidgetStand1"));
            this.Buy("WidgetStand0");
            EngineLoop.RunFrame();
            Assert.Equal(this.Bomb, this.Inventory.Widgets.Single(widget => widget != null).Data);
            Assert.True(this.Props["WidgetStand0"] == null && this.Props["WidgetStand1"] == null);
            Assert.True(this.Achievements.HasAwarded(purchased));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The hero takes the item on the shelf <paramref name="shelf"/>: its shelves are taken at once, without the HUD's
        /// purchase dialog, which this fixture does not build.
        /// </summary>
        private void Buy(string shelf)
        {
            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(this.Prop<ShopItemInteractable>(shelf));
            RunUntil(() => this.Props[shelf] == null || !this.Props[shelf].activeSelf, 50);
        }

        private static int SavedMedBayLevel()
        {
            return (int)SavedGame()["townUpgradeLevels"]["list"][(int)TownUpgrade.ID.MedicalBay];
        }

        private static JsonNode SavedGame()
        {
            return JsonNode.Parse(File.ReadAllText(SlotFile));
        }

        /// <summary>
        /// Whether the shelf <paramref name="shelf"/> shows, and what its sold-out sign says.
        /// </summary>
        private (bool, DialogueNode) SoldOutSign(string shelf)
        {
            Doodad sign = this.Prop<ShopItemInteractable>(shelf).Get<Doodad>("soldOutSign");
            return (this.Props[shelf].activeSelf, sign.GetComponent<TalkInteractable>().Get<DialogueNode>("rootDialogueNode"));
        }
    }
}
