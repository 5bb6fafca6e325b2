/*
 * Picks, with the given random generator, one event room in biomeRequirement whose
 * point-of-interest tags are still empty. It adds pointOfInterstRequirement to that room's tags,
 * sets its category to questCategory, gives it a new point-of-interest seed and writes it back
 * into the grid. Returns false, changing nothing, when no room qualifies.
 */
using System;
using MelbeTiaGames.Tools;
using UnityEngine;

public class CagedEvacueeQuest : Quest
{
    [SerializeField]
    private BiomeID biomeRequirement;

    [SerializeField]
    private RoomInfo.Category questCategory;

    [SerializeField]
    private PointOfInterestTags pointOfInterstRequirement;

    public override bool DistributeQuestRequirements(RoomGridBlueprint roomGrid, System.Random rng)
    {
        var availableEventCells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(roomGrid, (r) =>
        {
            return r.BiomeID == biomeRequirement &&
                r.Category == RoomInfo.Category.Event && r.PointOfInterestTagsToSpawn == PointOfInterestTags.None;
        });

        if (availableEventCells.Count > 0)
        {
            var targetRoom = availableEventCells.GetRandomElement(rng);
            RoomBlueprint room = roomGrid.GetBlueprintByLocalCoordinate(targetRoom);
            var tags = room.PointOfInterestTagsToSpawn;
            tags.Set(pointOfInterstRequirement);
            room.PointOfInterestTagsToSpawn = tags;
            // Only Event rooms are candidates, but the chosen room is then switched to
            // questCategory.
            room.Category = questCategory;
            room.PointsOfInterestSeed = rng.Next(0, 10000);
            roomGrid.SetRoomBlueprintAtCoordinate(room, targetRoom);
            return true;
        }

        return false;
    }
}
