using System;
using System.Collections.Generic;
using MelbeTiaGames.Sparklite.WorldGen;
using UnityEngine;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// The world generator's data in the "Singletons" scene: the room library (a room of every
    /// category, fitting every biome and opening, and a passthrough with a cave hole), the loot
    /// distributor, the quest distributor with a quest of each kind and the quest library holding them.
    /// </summary>
    public static class WorldAssets
    {
        /// <summary>
        /// Creates the room library, loot distributor, quest distributor and quest library singletons.
        /// </summary>
        public static void BuildSingletons()
        {
            List<object> rooms = new List<object>();
            foreach (RoomInfo.Category category in Enum.GetValues(typeof(RoomInfo.Category)))
            {
                rooms.Add(WorldAssets.Room(category.ToString(), category, false));
            }

            rooms.Add(WorldAssets.Room("PassthroughCaveHole", RoomInfo.Category.Passthrough, true));
            Objects.Child(null, "RoomInfoLibrary").AddComponent<RoomInfoLibrary>().SetItems("allRooms", rooms.ToArray());

            Objects.Child(null, "LootDistributor").AddComponent<LootDistributor>()
                .Set("fallbackSmallChestLoot", Objects.Asset<LootInfo>("SmallChestLoot"));

            Type distributor = typeof(QuestRequirementDistributor);
            Quest[] quests =
            {
                Objects.Asset<TwinExplorersQuest>("TwinExplorers").Set("anchorBiome", BiomeID.Foothills).Set("destinationBiome", BiomeID.Forest),
                Objects.Asset<RacerQuest>("Racer").Set("anchorBiome", BiomeID.Foothills).SetItems("validCategories", RoomInfo.Category.Empty, RoomInfo.Category.Passthrough),
                Objects.Asset<BioLabQuest>("BioLab"),
                Objects.Asset<CagedEvacueeQuest>("MonsterHunter").Set("biomeRequirement", BiomeID.Forest).Set("questCategory", RoomInfo.Category.CagedEvacuee),
            };
            Objects.Child(null, "QuestRequirementDistributor").AddComponent<QuestRequirementDistributor>()
                .Set("twinQuestLine", Serialized.New(distributor, "twinQuestLine", "introQuest", quests[0]))
                .Set("racerQuestLine", Serialized.New(distributor, "racerQuestLine", "introQuest", quests[1]))
                .Set("bioLabQuest", quests[2])
                .Set("monsterHunterQuest", quests[3]);
            Objects.Child(null, "QuestLibrary").AddComponent<QuestLibrary>().Set("allQuests", new List<Quest>(quests));
        }

        private static RoomInfo Room(string name, RoomInfo.Category category, bool hasCaveDoor)
        {
            return Objects.Asset<RoomInfo>(name)
                .Set("primaryCategory", category)
                .Set("allowedBiomes", (BiomeID)0x7F)
                .Set("openings", new RoomExits(RoomExitOpening.Either, RoomExitOpening.Either, RoomExitOpening.Either, RoomExitOpening.Either))
                .Set("poiTags", (PointOfInterestTags)0x1F)
                .Set("hasCaveDoor", hasCaveDoor);
        }
    }
}
