using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// This quest has two Anchor rooms in the jetpack area randomly selected
/// to tag that to be the racer and finish line rooms.
/// </summary>
public class RacerQuest : Quest
{
    [SerializeField]
    private BiomeID anchorBiome;

    [SerializeField]
    private List<RoomInfo.Category> validCategories;

    int numRoomsAway;

    public override bool DistributeQuestRequirements(RoomGridBlueprint roomGrid, System.Random rng)
    {
        // Find grid of the anchor biome. This is the location of the racer and finish line rooms.
        var anchorRooms = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
                    roomGrid,
                    (RoomBlueprint r) =>
                    {
                        // Only rooms with no point-of-interest tags yet qualify, so quests never
                        // stack on one room.
                        return r.BiomeID == this.anchorBiome
                        && this.validCategories.Contains(r.Category)
                        && r.PointOfInterestTagsToSpawn == PointOfInterestTags.None;
                    });

        // Two distinct rooms are needed; with fewer, nothing is tagged and the quest is reported
        // unsupported for this map.
        if (anchorRooms.Count >= 2)
        {
            // Choose the start room randomly.
            var startRoom = anchorRooms.GetRandomElement(rng);
            this.AssignTagToRoom(roomGrid, startRoom, PointOfInterestTags.JetpackRacer, rng);
            // Removed so the finish line can't be drawn in the same room as the start.
            anchorRooms.Remove(startRoom);

            // Choose the finish line room
            var checkpointRoom = anchorRooms.GetRandomElement(rng);
            this.AssignTagToRoom(roomGrid, checkpointRoom, PointOfInterestTags.JetpackRacerFinishLine, rng);

            return true;
        }

        return false;
    }

    protected override void OnQuestComplete()
    {
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.JetpackRacerIsUnlocked = true;
    }
}
