using System;
using MelbeTiaGames.Tools;
using UnityEngine;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// The application-wide managers and libraries of the "Singletons" scene that every level reads, and the
    /// application manager holding the menu prefabs.
    /// </summary>
    public static class SingletonAssets
    {
        /// <summary>
        /// Creates the application manager, holding the menu prefabs.
        /// </summary>
        public static ApplicationManager BuildApplicationManager()
        {
            return Objects.Child(null, "ApplicationManager").AddComponent<ApplicationManager>()
                .Set("inGameMenuPrefab", MenuPrefabs.InGameMenu())
                .Set("pauseMenuPrefab", MenuPrefabs.PauseMenu())
                .Set("systemMessageMenuPrefab", MenuPrefabs.SystemMessage())
                .Set("overlayFadeDialogPrefab", MenuPrefabs.OverlayFadeDialog())
                .Set("inventionMenuPrefab", MenuPrefabs.InventionMenu())
                .Set("partsDialogPrefab", MenuPrefabs.PartsDialog())
                .Set("watermarkPrefab", MenuPrefabs.Watermark())
                .Set("globalRewardTable", Objects.Asset<RewardTable>("GlobalRewardTable"))
                .Set("sparklite50Reward", Objects.Asset<CurrencyAmountReward>("Sparklite50"));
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
        /// Creates the rumble manager, the loot banker and the libraries of biome infos and room prefabs that
        /// levels fill.
        /// </summary>
        public static void BuildManagers()
        {
            Objects.Child(null, "RumbleManager").AddComponent<RumbleManager>();
            Objects.Child(null, "LootBanker").AddComponent<LootBanker>();
            Objects.Child(null, "BiomeInfoLibrary").AddComponent<BiomeInfoLibrary>();
            Objects.Child(null, "RoomPrefabLibrary").AddComponent<RoomPrefabLibrary>();
        }
    }
}
