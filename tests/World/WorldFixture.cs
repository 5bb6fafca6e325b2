using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.WorldGen;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.Tilemaps;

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

        /// <summary>
        /// A tile asset; its name tells what was painted.
        /// </summary>
        internal static TileBase Tile(string name)
        {
            return Asset<NamedTile>(name);
        }

        /// <summary>
        /// Worldmap path tiles of a biome, named biome and exits (e.g. "Forest10" for east and west).
        /// </summary>
        internal static WorldmapPathTileGroup PathTiles(BiomeID biome)
        {
            var group = Asset<WorldmapPathTileGroup>(biome + "Tiles");
            foreach (RoomWalls walls in RoomWallsUtilities.Layouts.AllLayouts)
            {
                group.SetTileForExits(RoomExits.ConvertFromWalls(walls), Tile(biome.ToString() + (int)walls));
            }

            return group;
        }

        /// <summary>
        /// A value for the serialized field <paramref name="field"/> of <paramref name="owner"/> (an
        /// element where it is a list or array), its fields set from name, value pairs.
        /// </summary>
        internal static object Item(Type owner, string field, params object[] namesAndValues)
        {
            Type type = owner.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FieldType;
            type = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : type;
            object item = Activator.CreateInstance(type, true);
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                item.Set((string)namesAndValues[i], namesAndValues[i + 1]);
            }

            return item;
        }

        /// <summary>
        /// Sets the serialized list or array <paramref name="field"/> of <paramref name="target"/> to the items.
        /// </summary>
        internal static T SetItems<T>(this T target, string field, IEnumerable<object> items)
        {
            Type type = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FieldType;
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0]));
            foreach (object item in items)
            {
                list.Add(item);
            }

            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), list.Count);
                list.CopyTo(array, 0);
                return target.Set(field, array);
            }

            return target.Set(field, list);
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
            root.AddComponent<LootDistributor>().Set("fallbackSmallChestLoot", loot);
            root.AddComponent<QuestRequirementDistributor>()
                .Set("twinQuestLine", QuestLine(Asset<TwinExplorersQuest>("Twins").Set("anchorBiome", BiomeID.Forest).Set("destinationBiome", BiomeID.Swamp)))
                .Set("racerQuestLine", QuestLine(Asset<RacerQuest>("Racer").Set("anchorBiome", BiomeID.Mountains).Set("validCategories", new List<RoomInfo.Category> { RoomInfo.Category.Event, RoomInfo.Category.Passthrough })))
                .Set("bioLabQuest", Asset<BioLabQuest>("BioLab"))
                .Set("monsterHunterQuest", Asset<CagedEvacueeQuest>("MonsterHunter").Set("biomeRequirement", BiomeID.Mountains).Set("questCategory", RoomInfo.Category.CagedEvacuee));
            return new GameObject("WorldGenerator").AddComponent<WorldGeneratorTrigger>().Set("crewCard", Asset<CurrencyAmountReward>("CrewCard"));
        }

        private static object QuestLine(Quest intro)
        {
            return Item(typeof(QuestRequirementDistributor), "twinQuestLine", "introQuest", intro, "mainQuests", new List<Quest>(), "bonusQuests", new List<Quest>());
        }

        private sealed class NamedTile : TileBase
        {
        }
    }
}
