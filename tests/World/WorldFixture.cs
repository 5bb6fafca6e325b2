using System;
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.WorldGen;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;

namespace MelbeTiaGames.Tests.World
{
    /// <summary>
    /// The assets and singletons world generation reads, made as the Singletons scene and the room
    /// library would hold them: one room a category, all playable biomes, any exits.
    /// </summary>
    internal static class WorldFixture
    {
        internal const BiomeID Playable = BiomeID.Foothills | BiomeID.Forest | BiomeID.Swamp | BiomeID.Desert | BiomeID.Mountains;

        internal const PointOfInterestTags QuestTags = PointOfInterestTags.JetpackRacer | PointOfInterestTags.JetpackRacerFinishLine
            | PointOfInterestTags.BioLabEvacuee | PointOfInterestTags.TwinExplorerBoy | PointOfInterestTags.TwinExplorerGirl;

        internal static RoomInfo Room(string name, RoomInfo.Category category, BiomeID biomes = Playable, PointOfInterestTags tags = PointOfInterestTags.None, bool caveDoor = false)
        {
            var room = ScriptableObject.CreateInstance<RoomInfo>();
            room.name = name;
            room.Set("primaryCategory", category).Set("allowedBiomes", biomes).Set("openings", RoomExits.Layouts.Any)
                .Set("poiTags", tags).Set("hasCaveDoor", caveDoor);
            return room;
        }

        /// <summary>
        /// A room for every category the generator hands out; Passthrough and Event twice (with and
        /// without a cave door, with and without the quests' points of interest).
        /// </summary>
        internal static List<RoomInfo> Rooms()
        {
            var rooms = new List<RoomInfo>
            {
                Room("Passthrough", RoomInfo.Category.Passthrough),
                Room("PassthroughCave", RoomInfo.Category.Passthrough, tags: QuestTags, caveDoor: true),
                Room("Event", RoomInfo.Category.Event),
                Room("EventQuest", RoomInfo.Category.Event, tags: QuestTags),
                Room("Cave", RoomInfo.Category.Null, BiomeID.Caves),
                Room("CaveHole", RoomInfo.Category.CaveHoleEntrance, BiomeID.Caves),
            };
            foreach (RoomInfo.Category category in new[]
            {
                RoomInfo.Category.Empty, RoomInfo.Category.PassthroughHard, RoomInfo.Category.LandingZone, RoomInfo.Category.Digsite,
                RoomInfo.Category.Shrine, RoomInfo.Category.Minigame, RoomInfo.Category.MineEntrance, RoomInfo.Category.CagedEvacuee,
                RoomInfo.Category.ExitToFoothills, RoomInfo.Category.ExitToForest, RoomInfo.Category.ExitToSwamp,
                RoomInfo.Category.ExitToDesert, RoomInfo.Category.ExitToMountains,
            })
            {
                rooms.Add(Room(category.ToString(), category, tags: category.ToString().StartsWith("ExitTo") ? QuestTags : PointOfInterestTags.None));
            }

            return rooms;
        }

        internal static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// The Singletons scene's part for world generation: save games, application manager, room
        /// library, loot and quest distributors; returns a generator trigger with its crew card.
        /// </summary>
        internal static WorldGeneratorTrigger Singletons(List<RoomInfo> rooms)
        {
            var root = new GameObject("Singletons");
            root.AddComponent<RoomInfoLibrary>().Set("allRooms", rooms);
            var furnaceRewards = new List<RewardSourceID>();
            for (int i = 0; i < FurnaceLayoutTable.Generate().GetAllIds().Count; i++)
            {
                furnaceRewards.Add(Asset<RewardSourceID>("Furnace" + i));
            }

            root.AddComponent<ApplicationManager>().Set("furnaceRewardIDs", furnaceRewards)
                .Set("sparklite50Reward", Asset<CurrencyAmountReward>("Sparklite50"));
            var initialSave = Asset<SaveGameData>("InitialSave");
            initialSave.Get<EnumKeyedListInt>("townUpgradeLevels")[TownUpgrade.ID.BioLab] = 0;
            root.AddComponent<SaveGameManager>().Set("initialSaveGame", initialSave);
            var loot = Asset<LootInfo>("SmallChest");
            root.AddComponent<LootDistributor>().Set("fallbackSmallChestLoot", loot)
                .Set("smallChestLootPerCategories", Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(LootDistributor).GetNestedType("LootPerCategory", System.Reflection.BindingFlags.NonPublic))))
                .Set("beatsLoots", Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(LootDistributor).GetNestedType("BeatPerBiome", System.Reflection.BindingFlags.NonPublic))));
            root.AddComponent<QuestRequirementDistributor>()
                .Set("twinQuestLine", QuestLine(Asset<TwinExplorersQuest>("Twins").Set("anchorBiome", BiomeID.Forest).Set("destinationBiome", BiomeID.Swamp)))
                .Set("racerQuestLine", QuestLine(Asset<RacerQuest>("Racer").Set("anchorBiome", BiomeID.Mountains).Set("validCategories", new List<RoomInfo.Category> { RoomInfo.Category.Event, RoomInfo.Category.Passthrough })))
                .Set("bioLabQuest", Asset<BioLabQuest>("BioLab"))
                .Set("monsterHunterQuest", Asset<CagedEvacueeQuest>("MonsterHunter").Set("biomeRequirement", BiomeID.Mountains).Set("questCategory", RoomInfo.Category.CagedEvacuee));
            return new GameObject("WorldGenerator").AddComponent<WorldGeneratorTrigger>().Set("crewCard", Asset<CurrencyAmountReward>("CrewCard"));
        }

        private static object QuestLine(Quest intro)
        {
            object line = Activator.CreateInstance(typeof(QuestRequirementDistributor).GetNestedType("QuestLine", System.Reflection.BindingFlags.NonPublic), true);
            return line.Set("introQuest", intro).Set("mainQuests", new List<Quest>()).Set("bonusQuests", new List<Quest>());
        }
    }
}
