/*
 * Picks, with the given random generator, one swamp-biome event room whose point-of-interest tags
 * are still empty. It adds the BioLabEvacuee tag to that room, gives it a new point-of-interest
 * seed and writes it back into the grid. Returns false, changing nothing, when no room qualifies.
 */
using System;
using MelbeTiaGames.Tools;
using UnityEngine;

public class BioLabQuest : Quest
{
    public override bool DistributeQuestRequirements(RoomGridBlueprint roomGrid, System.Random rng)
    {
        var availableEventCells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(roomGrid, (r) =>
        {
            return r.BiomeID == BiomeID.Swamp &&
                r.Category == RoomInfo.Category.Event &&
                r.PointOfInterestTagsToSpawn == PointOfInterestTags.None;
        });

        if (availableEventCells.Count > 0)
        {
            var targetRoom = availableEventCells.GetRandomElement(rng);
            RoomBlueprint room = roomGrid.GetBlueprintByLocalCoordinate(targetRoom);
            var tags = room.PointOfInterestTagsToSpawn;
            tags.Set(PointOfInterestTags.BioLabEvacuee);
            room.PointOfInterestTagsToSpawn = tags;
            // The seed is drawn from the same rng, in the range 0 to 9999.
            room.PointsOfInterestSeed = rng.Next(0, 10000);
            roomGrid.SetRoomBlueprintAtCoordinate(room, targetRoom);
            return true;
        }

        return false;
    }
}
