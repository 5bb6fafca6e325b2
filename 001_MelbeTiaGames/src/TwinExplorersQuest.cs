/*
 * Places the quest's two characters on the generated room grid. The TwinExplorerGirl tag goes in a
 * random valid room of the anchor biome, and the TwinExplorerBoy tag goes in a different random
 * valid room of the destination biome. Valid rooms are untagged Event rooms of the biome, or
 * untagged biome exit rooms when no Event room remains. Placement tags both rooms or neither, and
 * completing the quest sets the save's NumDeathsUntilTwinsExplore to 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Serialization;

public class TwinExplorersQuest : Quest
{
    /// <summary>
    /// FormerlySerializedAs lets data stored under the key requiredBiome load into this field.
    /// </summary>
    [SerializeField, FormerlySerializedAs("requiredBiome")]
    BiomeID anchorBiome; // Location of the quest starter.
    [SerializeField]
    BiomeID destinationBiome; // Location of the quest's twin.

    public override bool DistributeQuestRequirements(RoomGridBlueprint roomGrid, System.Random rng)
    {
        bool isAnchorValid = this.AssignAnchorAndDestination(roomGrid, rng);
        return isAnchorValid;
    }

    private bool AssignAnchorAndDestination(RoomGridBlueprint roomGrid, System.Random rng)
    {
        // Get the rooms in the anchor biome, and destination biome, with some exceptions for where
        // the anchor(s) can exist.
        var anchorRooms = GetValidRoomsInBiome(roomGrid, this.anchorBiome);

        Vector2Int startRoom = new Vector2Int(-1, -1);
        // Only one random anchor room is tried; if no destination room is left for it, the method
        // returns false without picking another anchor.
        if (anchorRooms.Count >= 1)
        {
            startRoom = anchorRooms.GetRandomElement(rng);
            // The start room is tagged only after this search, so it still looks valid here;
            // passing it as ignored keeps both twins out of one room when the two biomes are the
            // same.
            var destinationRooms = GetValidRoomsInBiome(roomGrid, this.destinationBiome, startRoom);

            if (destinationRooms.Count >= 1)
            {
                // Both random picks and each tag's seed draw from the same rng, so reordering
                // these calls changes the layout produced for a given seed.
                this.AssignTagToRoom(roomGrid, startRoom, PointOfInterestTags.TwinExplorerGirl, rng);
                var endRoom = destinationRooms.GetRandomElement(rng);
                this.AssignTagToRoom(roomGrid, endRoom, PointOfInterestTags.TwinExplorerBoy, rng);

                // Valid placement, break out.
                return true;
            }
        }

        return false;
    }

    private static List<Vector2Int> GetValidRoomsInBiome(RoomGridBlueprint roomGrid, BiomeID biomeID, params Vector2Int[] roomsToIgnore)
    {
        var validRooms = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
            roomGrid,
            (RoomBlueprint r) =>
            {
                return r.BiomeID == biomeID
                 && r.Category == RoomInfo.Category.Event
                 && r.PointOfInterestTagsToSpawn == PointOfInterestTags.None;
            });

        // Removes ignored rooms from the Event search; the fallback search below reapplies this
        // exclusion.
        foreach (var roomToIgnore in roomsToIgnore)
        {
            if (validRooms.Contains(roomToIgnore))
            {
                validRooms.Remove(roomToIgnore);
            }
        }

        // Find rooms if there aren't any events
        if (validRooms.Count == 0)
        {
            // Example: if one biome holds both twins and has only one Event room, the start room
            // takes that room, the Event list is left empty, and the exit rooms are searched
            // instead.
            validRooms = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
                roomGrid,
                (RoomBlueprint r) =>
                {
                    if (r.BiomeID == biomeID)
                    {
                        switch (r.Category)
                        {
                            case RoomInfo.Category.ExitToForest:
                            case RoomInfo.Category.ExitToFoothills:
                            case RoomInfo.Category.ExitToSwamp:
                            case RoomInfo.Category.ExitToDesert:
                            case RoomInfo.Category.ExitToMountains:
                                return r.PointOfInterestTagsToSpawn == PointOfInterestTags.None;
                        }
                    }

                    return false;
                });
            validRooms.RemoveAll(room => roomsToIgnore.Contains(room));
        }

        return validRooms;
    }

    protected override void OnQuestComplete()
    {
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.NumDeathsUntilTwinsExplore = 2;
    }
}
