using System.Collections.Generic;
using UnityEngine;

public static class RoomGridBlueprintUtilities {

    // DDA
    // Updated to calculate walkback for Compass
    public static RoomGridCompass CalculateRoomDistances(RoomGridBlueprint roomGrid, Vector2Int startingCell, bool allowCrossingZones = true) {
        // Initialize "un-visited set" and the initial distances array
        List<int> unvisitedSetDeDupe = new List<int>();

        // Walkback Paths
        RoomWalls[] walkbackPath = new RoomWalls[roomGrid.NumRooms];
        int[] distanceScores = new int[roomGrid.NumRooms];

        // Initialize our walkback paths, distanceScores, and our unvisited set
        for (int i = 0; i < roomGrid.NumRooms; i++) {
            distanceScores[i] = int.MaxValue;
            walkbackPath[i] = RoomWalls.None;
            unvisitedSetDeDupe.Add(i);
        }

        // Our score for the starting cell will be 0
        int indexOfStartingCell = GridMath.ConvertCoordinateToIndex(startingCell,roomGrid.NumColumns);
        distanceScores[indexOfStartingCell] = 0;

        int numIterations = 0;

        while (unvisitedSetDeDupe.Count > 0) {
            // Lets get the closest node to the start that we have yet to visit
            int indexForCheapestNode = GetIndexWithMinimumScore(unvisitedSetDeDupe, distanceScores);

            unvisitedSetDeDupe.Remove(indexForCheapestNode);
            Vector2Int coordinateForCheapestCell = GridMath.ConvertIndexToCoordinate(indexForCheapestNode, roomGrid.NumColumns);

            // For neighboring node (that has not yet been visited)...
            var neighboringNodeIndeces = roomGrid.GetNeighboringIndecesForCell(coordinateForCheapestCell, allowCrossingZones);
            foreach (var neighborNodeIndex in neighboringNodeIndeces) {
                if (unvisitedSetDeDupe.Contains(neighborNodeIndex) && distanceScores[indexForCheapestNode] != int.MaxValue) {
                    // Our score is the distance from the current node - 1 + (distance to travel from one node to the next - 1)
                    int tentativeNodeDistanceScore = distanceScores[indexForCheapestNode] + 1;

                    if (tentativeNodeDistanceScore < distanceScores[neighborNodeIndex]) {
                        // If it is less than the score located at the empty grid in DistanceScores, set it.
                        distanceScores[neighborNodeIndex] = tentativeNodeDistanceScore;

                        // Calculate the opposing wall measured from neighboringNodeIndex
                        Vector2Int direction = coordinateForCheapestCell - GridMath.ConvertIndexToCoordinate(neighborNodeIndex, roomGrid.NumColumns);
                        walkbackPath[neighborNodeIndex] = RoomWallsUtilities.GetWallForDirection(direction);
                    }
                }
            }

            // Emergency exit to avoid spinning forever
            if (numIterations++ > 10000) {
#if UNITY_EDITOR
                Debug.LogWarning("Emergency breaking the loop");
#endif
                break;
            }
        }

        // Return a new RoomGridCompass to keep our found distances and walkback paths
        return new RoomGridCompass(distanceScores, walkbackPath, roomGrid.NumColumns);
    }


    // Helper function to grab the minimum score of a cell from the given list of indeces
    private static int GetIndexWithMinimumScore(List<int> indecesToCheck, int[] distances) {
        int minimumIndex = indecesToCheck[0];
        int currentMinimumScore = int.MaxValue;
        foreach (var currentIndex in indecesToCheck) {
            if (distances[currentIndex] < currentMinimumScore) {
                currentMinimumScore = distances[currentIndex];
                minimumIndex = currentIndex;
            }
        }

        return minimumIndex;
    }



    // Struct to  represent our DDA calculations, 2, distances and walkbacks for each cell
    public struct RoomGridCompass {

        public int[] DistancesToStart { get; private set; }
        public RoomWalls[] WalkbackPath { get; private set; }
        private int numColumns;

        public RoomGridCompass(int[] distances, RoomWalls[] walkbackPath, int numColumns) {

            DistancesToStart = new int[distances.Length];
            distances.CopyTo(DistancesToStart, 0);

            WalkbackPath = new RoomWalls[walkbackPath.Length];
            walkbackPath.CopyTo(WalkbackPath, 0);

            this.numColumns = numColumns;
        }

        public int GetDistanceFromCell(Vector2Int roomCell) {
            int indexFromCell = GridMath.ConvertCoordinateToIndex(roomCell, numColumns);
            return DistancesToStart[indexFromCell];
        }

        public RoomWalls GetBestDirectionFromCell(Vector2Int roomCell) {
            int indexFromCell = GridMath.ConvertCoordinateToIndex(roomCell, numColumns);
            return WalkbackPath[indexFromCell];
        }
    }
}
