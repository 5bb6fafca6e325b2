using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// The application-wide managers and libraries of the "Singletons" scene that every level reads, and the
    /// data the application manager holds: the menu prefabs, the achievements and stats the game awards, the
    /// buffs and shot patterns it applies and the reward of a missing one.
    /// </summary>
    public static class SingletonAssets
    {
        /// <summary>
        /// Creates the application manager, holding the menu prefabs and the application's data;
        /// <paramref name="items"/> names the currencies.
        /// </summary>
        public static ApplicationManager BuildApplicationManager(ItemLibrary items)
        {
            Currency scrap = items.Currencies.Scrap;
            return Objects.Child(null, "ApplicationManager").AddComponent<ApplicationManager>()
                .Set("inGameMenuPrefab", MenuPrefabs.InGameMenu())
                .Set("pauseMenuPrefab", MenuPrefabs.PauseMenu())
                .Set("systemMessageMenuPrefab", MenuPrefabs.SystemMessage())
                .Set("overlayFadeDialogPrefab", MenuPrefabs.OverlayFadeDialog())
                .Set("inventionMenuPrefab", MenuPrefabs.InventionMenu())
                .Set("partsDialogPrefab", MenuPrefabs.PartsDialog())
                .Set("watermarkPrefab", MenuPrefabs.Watermark())
                .Set("globalAchievementData", SingletonAssets.AchievementData(scrap, items.AllGearDatas[0]))
                .Set("globalRewardTable", Objects.Asset<RewardTable>("GlobalRewardTable"))
                .Set("sparklite50Reward", Objects.Asset<CurrencyAmountReward>("Sparklite50").Set("currencyAmount", new CurrencyAmount(scrap, 50)))
                .Set("buffTemplates", new ApplicationManager.BuffTemplateSet
                {
                    HitInvulnerability = Objects.Asset<BuffTemplate>("HitInvulnerability").Set("duration", 0.5f),
                    Confusion = Objects.Asset<BuffTemplate>("Confusion"),
                })
                .Set("headingPatterns", new ApplicationManager.HeadingPatternSet
                {
                    Straight = HeadingPattern.CreateInstance("Straight", 0f),
                    RandomRadial = RandomInArcPattern.CreateInstance("RandomRadial", 360f),
                })
                .Set("smallWinFanfare", Objects.Asset<SoundEffect>("SmallWinFanfare"))
                .Set("deathSlowMoCurve", Curve.CreateCurve(new Keyframe(0f, 0.2f), new Keyframe(1f, 1f)));
        }

        /// <summary>
        /// Creates the item library: a currency of each name, the gold card gear and the empty patch (0 by 0).
        /// </summary>
        public static ItemLibrary BuildItemLibrary()
        {
            ItemLibrary library = Objects.Child(null, "ItemLibrary").AddComponent<ItemLibrary>()
                .Set("emptyPatch", Objects.Asset<Patch>("EmptyPatch").Set("patchSize", Vector2Int.zero))
                .Set("gearDatas", new[] { Objects.Asset<Gear>("GoldCard") });
            object currencies = library.Currencies;
            foreach (System.Reflection.FieldInfo field in currencies.GetType().GetFields())
            {
                field.SetValue(currencies, Objects.Asset<Currency>(field.Name));
            }

            return library;
        }

        /// <summary>
        /// Creates the surface manager: the data of every surface, a pit hurting by a point.
        /// </summary>
        public static SurfaceManager BuildSurfaceManager()
        {
            SurfaceManager surfaces = Objects.Child(null, "SurfaceManager").AddComponent<SurfaceManager>().Filled();
            EnumKeyedList<SurfaceManager.SurfaceData> data = surfaces.Get<EnumKeyedList<SurfaceManager.SurfaceData>>("surfaceData");
            foreach (SurfaceID id in Enum.GetValues(typeof(SurfaceID)))
            {
                data[id] = new SurfaceManager.SurfaceData();
            }

            DamageInfo pitDamage = Objects.Asset<DamageInfo>("PitDamage");
            pitDamage.Amount = 1f;
            data[SurfaceID.Pit].Set("damage", pitDamage);
            return surfaces;
        }

        /// <summary>
        /// Creates the rumble manager, the loot banker, making change in pickups of 10, 5 and 1
        /// <paramref name="scrap"/>, and the libraries of biome infos and room prefabs that levels fill.
        /// </summary>
        public static void BuildManagers(Currency scrap)
        {
            Objects.Child(null, "RumbleManager").AddComponent<RumbleManager>();
            Objects.Child(null, "LootBanker").AddComponent<LootBanker>().Set(
                "currenciesBigToSmall",
                new List<CurrencyPickupInfo> { SingletonAssets.ScrapPickup(scrap, 10), SingletonAssets.ScrapPickup(scrap, 5), SingletonAssets.ScrapPickup(scrap, 1) });
            Objects.Child(null, "BiomeInfoLibrary").AddComponent<BiomeInfoLibrary>();
            Objects.Child(null, "RoomPrefabLibrary").AddComponent<RoomPrefabLibrary>();
        }

        /// <summary>
        /// A pickup of <paramref name="amount"/> <paramref name="scrap"/> that goes to the hero once it lands,
        /// thrown in a projectile that falls to the ground.
        /// </summary>
        private static CurrencyPickupInfo ScrapPickup(Currency scrap, int amount)
        {
            PickupProjectile projectile = Objects.Prefab("Scrap" + amount + "Projectile", go =>
            {
                go.AddComponent<Node>();
                object config = default(BaseController2D.Configuration);
                config.Set("updateEveryFrame", true).Set("gravityScale", 1f).Set("mass", 1f);
                go.AddComponent<ProjectileController2D>().Set("physicsTransform", go.transform).Set("configBase2d", config);
                go.AddComponent<PickupProjectile>();
            }).GetComponent<PickupProjectile>();
            return Objects.Asset<CurrencyPickupInfo>("Scrap" + amount)
                .Set("currencyAmount", new CurrencyAmount(scrap, amount))
                .Set("autoAcquire", true)
                .Set("animTemplate", Objects.Asset<AnimTemplate>("ScrapAnims"))
                .Set("projPrefab", projectile);
        }

        /// <summary>
        /// The achievements and stats the game awards, with their thresholds: collecting
        /// <paramref name="scrap"/> counts, getting <paramref name="goldCard"/> awards and inventing it, the item
        /// library's one invention, qualifies; earning all the others awards the last.
        /// </summary>
        private static GlobalAchievementData AchievementData(Currency scrap, Gear goldCard)
        {
            List<UserAchievement> all = new List<UserAchievement>();
            UserAchievement Achievement(string name)
            {
                all.Add(Objects.Asset<UserAchievement>(name));
                return all[all.Count - 1];
            }

            return new GlobalAchievementData()
                .Set("defeatAnEnemyStat", Objects.Asset<UserStat>("DefeatAnEnemy"))
                .Set("completeAllFurnacesAchievement", Achievement("CompleteAllFurnaces"))
                .Set("requiredRCBlimpMultiHits", 3)
                .Set("requiredAccumulatedJumpDownTiles", 3)
                .Set("purchaseWidgetAchievement", Achievement("PurchaseWidget"))
                .Set("hammerEnemiesConsecutivelyAchievement", Achievement("HammerEnemiesConsecutively"))
                .Set("requiredConsecutiveHammerHits", 3)
                .Set("inventionAchievementData", new InventionAchievementData()
                    .Set("inventAnInventionAchievement", Achievement("InventAnInvention"))
                    .Set("inventAllInventionsAchievement", Achievement("InventAllInventions"))
                    .Set("qualifyingInventions", new InventionData[] { goldCard }))
                .Set("currencyCollectionAchievementData", new CurrencyCollectionAchievementData()
                    .Set("qualifyingSparkliteCurrency", scrap)
                    .Set("collectSparkliteStat", Objects.Asset<UserStat>("CollectSparklite"))
                    .Set("getALotOfScrapInRunAchievement", Achievement("GetALotOfScrapInRun"))
                    .Set("getALotOfScrapInRunAchievementThreshold", 500))
                .Set("montyAchievementData", new MontyAchievementData()
                    .Set("goldCardAchievement", Achievement("GoldCard"))
                    .Set("qualifyingGoldCardGear", goldCard))
                .Set("beatsAchievementData", new BeatsAchievementData()
                    .Set("findBeatInWorldAchievement", Achievement("FindBeatInWorld"))
                    .Set("findHalfBeatsAchievement", Achievement("FindHalfBeats"))
                    .Set("findAllBeatsAchievement", Achievement("FindAllBeats")))
                .Set("earnAllAchievementData", new EarnAllAchievementData()
                    .Set("qualifyingAchievements", all.ToArray())
                    .Set("earnAllAchievement", Objects.Asset<UserAchievement>("EarnAll")));
        }
    }
}
