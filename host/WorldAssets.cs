using System;
using System.Collections.Generic;
using MelbeTiaGames.Sparklite.WorldGen;
using UnityEngine;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// The world generator's data in the "Singletons" scene: the room library (a room of every
    /// category, fitting every biome and opening, and a passthrough with a cave hole), the loot
    /// distributor and the quest distributor with a quest of each kind.
    /// </summary>
    public static class WorldAssets
    {
        /// <summary>
        /// Creates the room library, loot distributor and quest distributor singletons.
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
            Objects.Child(null, "QuestRequirementDistributor").AddComponent<QuestRequirementDistributor>()
                .Set("twinQuestLine", Serialized.New(distributor, "twinQuestLine", "introQuest", Objects.Asset<TwinExplorersQuest>("TwinExplorers").Set("anchorBiome", BiomeID.Foothills).Set("destinationBiome", BiomeID.Forest)))
                .Set("racerQuestLine", Serialized.New(distributor, "racerQuestLine", "introQuest", Objects.Asset<RacerQuest>("Racer").Set("anchorBiome", BiomeID.Foothills).SetItems("validCategories", RoomInfo.Category.Empty, RoomInfo.Category.Passthrough)))
                .Set("bioLabQuest", Objects.Asset<BioLabQuest>("BioLab"))
                .Set("monsterHunterQuest", Objects.Asset<CagedEvacueeQuest>("MonsterHunter").Set("biomeRequirement", BiomeID.Forest).Set("questCategory", RoomInfo.Category.CagedEvacuee));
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
