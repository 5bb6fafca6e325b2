using System;
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using MelbeTiaGames.Sparklite.WorldGen;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelbeTiaGames.Tests.Economy
{
    /// <summary>
    /// Base of the economy tests: the reward assets of a small game, the "Singletons" scene that holds
    /// them (ApplicationManager, SaveGameManager, ItemLibrary, QuestLibrary...), the primary player with
    /// their user, and a hero object carrying an <see cref="InventoryPlayerUser"/>.
    /// </summary>
    public abstract class EconomyTest : EngineTest
    {
        protected readonly Currency Scrap = Asset<Currency>("Scrap");
        protected readonly Currency Sparklite = Asset<Currency>("SparkliteChunk");
        protected readonly Currency Shiny = Asset<Currency>("ShinyPiece");
        protected readonly Patch EmptyPatch = Asset<Patch>("EmptyPatch").Set("patchSize", Vector2Int.zero);
        protected readonly Patch HealthPatch = Asset<Patch>("MaxHealthPatch").Set("healthToAdd", 2);
        protected readonly Patch WidePatch = Asset<Patch>("WidePatch").Set("patchSize", new Vector2Int(2, 1));
        protected readonly Patch BigPatch = Asset<Patch>("BigPatch").Set("patchSize", new Vector2Int(2, 2));
        protected readonly Gear GoldCard = Asset<Gear>("GoldCard");
        protected readonly GunData Gun = Asset<GunData>("Crossbow");
        protected readonly Part Cog = Asset<Part>("Cog");
        protected readonly DungeonKey Key = Asset<DungeonKey>("VaultKey");
        protected readonly WidgetData Bomb = Asset<WidgetData>("Bomb").Set("initialNumUses", 3);
        protected readonly RewardSourceID ChestSource = Asset<RewardSourceID>("ChestSource");
        protected readonly UserAchievement GoldCardAchievement = Asset<UserAchievement>("GoldCardAchievement");
        protected readonly UserAchievement InventAllAchievement = Asset<UserAchievement>("InventAllAchievement");
        protected readonly UserAchievement InventOneAchievement = Asset<UserAchievement>("InventOneAchievement");
        protected readonly UserAchievement LotOfScrapAchievement = Asset<UserAchievement>("LotOfScrapAchievement");
        protected readonly UserStat SparkliteStat = Asset<UserStat>("SparkliteStat");
        protected readonly SaveGameData InitialSave = ScriptableObject.CreateInstance<SaveGameData>();
        protected readonly List<Quest> Quests = new List<Quest>();
        protected readonly List<RewardTable.RewardEntry> RewardEntries = new List<RewardTable.RewardEntry>();

        protected EconomyTest()
        {
            this.Gun.Set("prototypeCost", new List<CurrencyAmount> { new CurrencyAmount(this.Scrap, 10) })
                .Set("inventPartCost", new List<Part> { this.Cog })
                .Set("inventCurrencyCost", new List<CurrencyAmount> { new CurrencyAmount(this.Shiny, 10) });
            this.InitialSave
                .Set("townUpgradeLevels", Levels(0, 0, 0, 0, 0))
                .Set("equippedItems", new SaveableGUID[2])
                .Set("savedHealthPoints", new ClampedValue(10, 10))
                .Set("savedEnergyPoints", new ClampedValue(5, 5));
            AsFromFile(this.InitialSave);
        }

        protected ApplicationManager App
        {
            get { return ApplicationManager.Instance; }
        }

        protected SaveGameData Save
        {
            get { return ApplicationManager.Instance.CurrentSaveGameData; }
        }

        protected UserAchievements Achievements
        {
            get { return Player.Primary.User.Achievements; }
        }

        /// <summary>The hero object made by <see cref="Start"/>.</summary>
        protected InventoryPlayerUser Hero { get; private set; }

        protected Inventory Inventory
        {
            get { return this.Hero.Inventory; }
        }

        /// <summary>
        /// A named data asset, as the project's asset files hold them.
        /// </summary>
        protected static T Asset<T>(string name) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return AsFromFile(asset);
        }

        /// <summary>
        /// Gives the serialized fields left null their empty values, as reading the asset's file does.
        /// </summary>
        protected static T AsFromFile<T>(T asset)
        {
            SaveGameSerializer.FromJsonOverwrite(SaveGameSerializer.ToJson(asset), asset);
            return asset;
        }

        protected CurrencyPickupInfo ScrapPickup(int amount)
        {
            return Asset<CurrencyPickupInfo>("Scrap" + amount).Set("currencyAmount", new CurrencyAmount(this.Scrap, amount));
        }

        protected static EnumKeyedListInt Levels(params int[] levels)
        {
            var list = new EnumKeyedListInt();
            for (int i = 0; i < levels.Length; i++)
            {
                list[i] = levels[i];
            }

            return list;
        }

        protected RewardSourceID AddRewardSource(RewardSourceID source, Reward reward)
        {
            this.RewardEntries.Add(new RewardTable.RewardEntry { SourceID = source, Reward = reward });
            return source;
        }

        /// <summary>
        /// Loads the "Singletons" scene as the game does at start, picks save slot 0, creates the primary
        /// player (clearing the achievements the platform recorded for them) and gives them a hero whose
        /// inventory is read from the current save, as a level does when it spawns the hero.
        /// </summary>
        protected void Start()
        {
            SceneManager.RegisterSceneBuilder("Singletons", this.BuildSingletons);
            SceneManager.LoadScene("Singletons");
            EngineLoop.RunFrame();
            SaveGameManager.Instance.SetCurrentGameIndex(0);

            Player.CreateDefault();
            this.Achievements.ResetAll();
            this.SpawnHero();
        }

        /// <summary>
        /// Replaces the hero with a new one holding the current save's inventory.
        /// </summary>
        protected void SpawnHero()
        {
            if (this.Hero != null)
            {
                UnityEngine.Object.DestroyImmediate(this.Hero.gameObject);
            }

            var heroObject = new GameObject("Hero");
            this.Hero = heroObject.AddComponent<InventoryPlayerUser>();
            Player.Primary.PlayerObject = heroObject;
            this.Hero.Inventory = this.Save.GetSavedInventory();
        }

        public override void Dispose()
        {
            Player.Primary?.Destroy();
            base.Dispose();
        }

        /// <summary>
        /// Hands every message it receives to a callback.
        /// </summary>
        protected sealed class Listener : MelbeTiaGames.StateMachine.IMessageReceiver
        {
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

        private void BuildSingletons()
        {
            var achievements = new GlobalAchievementData()
                .Set("inventionAchievementData", new InventionAchievementData()
                    .Set("inventAnInventionAchievement", this.InventOneAchievement)
                    .Set("inventAllInventionsAchievement", this.InventAllAchievement)
                    .Set("qualifyingInventions", new InventionData[] { this.GoldCard, this.Gun }))
                .Set("currencyCollectionAchievementData", new CurrencyCollectionAchievementData()
                    .Set("qualifyingSparkliteCurrency", this.Scrap)
                    .Set("collectSparkliteStat", this.SparkliteStat)
                    .Set("getALotOfScrapInRunAchievement", this.LotOfScrapAchievement)
                    .Set("getALotOfScrapInRunAchievementThreshold", 100))
                .Set("montyAchievementData", new MontyAchievementData()
                    .Set("goldCardAchievement", this.GoldCardAchievement)
                    .Set("qualifyingGoldCardGear", this.GoldCard));

            var app = new GameObject("ApplicationManager").AddComponent<ApplicationManager>()
                .Set("globalAchievementData", achievements)
                .Set("globalRewardTable", ScriptableObject.CreateInstance<RewardTable>().Set("entries", this.RewardEntries))
                .Set("furnaceRewardIDs", new List<RewardSourceID>())
                .Set("headingPatterns", new ApplicationManager.HeadingPatternSet());
            app.gameObject.AddComponent<SaveGameManager>().Set("initialSaveGame", this.InitialSave);

            var library = new GameObject("ItemLibrary").AddComponent<ItemLibrary>();
            library.Currencies.Scrap = this.Scrap;
            library.Currencies.SparkliteChunk = this.Sparklite;
            library.Currencies.ShinyPiece = this.Shiny;
            library.Set("emptyPatch", this.EmptyPatch)
                .Set("patches", new[] { this.HealthPatch, this.WidePatch, this.BigPatch })
                .Set("gearDatas", new[] { this.GoldCard })
                .Set("widgets", new[] { this.Bomb })
                .Set("otherRewards", new Reward[] { this.Gun, this.Cog, this.Key });

            new GameObject("QuestLibrary").AddComponent<QuestLibrary>().Set("allQuests", this.Quests);
            new GameObject("RoomInfoLibrary").AddComponent<RoomInfoLibrary>().Set("allRooms", new List<RoomInfo>());
        }
    }
}
