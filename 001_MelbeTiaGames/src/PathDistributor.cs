using MelbeTiaGames.Tools;
using UnityEngine;

public class PathDistributor
{
    /// <summary>
    /// Carves the main path: starts at the Foothills digsite cell and follows each room's
    /// ClosestExitToLandingZone, opening walls, until a room reports no such exit.
    /// </summary>
    public void AddPathsToBiomeGrid(RoomGridBlueprint biomeGrid, System.Random rng)
    {
        // Connect the landing zone to blockade
        Vector2Int currentRoomCoordinate = biomeGrid.GetCellForCategoryInBiome(BiomeID.Foothills, RoomInfo.Category.Digsite);

        // Get the landing zone from the biome grid
        RoomBlueprint currentRoomBlueprint = biomeGrid.GetBlueprintByLocalCoordinate(currentRoomCoordinate);

        // Traverse until we get to a room that has no exits so that we put the exit there.
        RoomWalls lastRoomClosestWall = RoomWalls.None;

        int n = 0;
        while (true)
        {
            // Get the closest exit
            RoomWalls closestWallToLandingZone = currentRoomBlueprint.ClosestExitToLandingZone;
            Vector2Int direction = RoomWallsUtilities.GetDirectionForWall(closestWallToLandingZone);

            // Open the exit
            currentRoomBlueprint = OpenPathInDirection(currentRoomBlueprint, direction);

            // Make a path from the last room to the current one
            if (lastRoomClosestWall != RoomWalls.None)
            {
                // Because we are tracking closest wall, the path needs to go in the opposite direction of that wall
                var nextRoomClosestWall = RoomWallsUtilities.GetOpposite(lastRoomClosestWall);
                // Opens the wall facing back toward the previous room, so the two rooms are joined
                // from both sides.
                Vector2Int connectionDirection = RoomWallsUtilities.GetDirectionForWall(nextRoomClosestWall);
                currentRoomBlueprint = OpenPathInDirection(currentRoomBlueprint, connectionDirection);
            }

            // Set the room in the biome
            biomeGrid.SetRoomBlueprintAtCoordinate(currentRoomBlueprint, currentRoomCoordinate);

            // A room with no exit toward the landing zone ends the path.
            if (currentRoomBlueprint.ClosestExitToLandingZone == RoomWalls.None)
            {
                break;
            }

            // Remembered so the next room can open the wall that leads back here.
            lastRoomClosestWall = currentRoomBlueprint.ClosestExitToLandingZone;

            // Get a new room to go to
            currentRoomCoordinate += direction;
            currentRoomBlueprint = biomeGrid.GetBlueprintByLocalCoordinate(currentRoomCoordinate);

            if (n++ > 1000)
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Returns a copy with the wall for the direction added to PrimaryPath; walls already open stay
    /// open, and the input blueprint is left unchanged.
    /// </summary>
    private RoomBlueprint OpenPathInDirection(RoomBlueprint room, Vector2Int direction)
    {
        var requiredPath = RoomWallsUtilities.GetWallForDirection(direction);
        RoomWalls path = room.PrimaryPath;
        RBFlagsHelper.Set(ref path, requiredPath);

        return new RoomBlueprint(room)
        {
            PrimaryPath = path
        };
    }
}
