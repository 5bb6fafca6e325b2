/*
 * Opens extra walls in a finished maze grid, in place, so the maze gains loops. CutLoops draws
 * random cells and skips cells holding -1 or 0. For each remaining cell it opens the wall toward a
 * random in-grid neighbor whose direction bit is still clear. The caller's Random drives every
 * draw, so the same seed and grid give the same cuts.
 */
namespace MelbeTiaGames.Sparklite.WorldGen
{
    using System;
    using System.Collections.Generic;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using Random = System.Random;

    public class MazeLoopCutter
    {
        private Random rng;
        private int[,] grid;
        private int numLoopsToCut;

        public MazeLoopCutter(int[,] grid, int numLoopsToCut, Random rng)
        {
            this.grid = grid;
            this.numLoopsToCut = numLoopsToCut;
            this.rng = rng;
        }

        public void CutLoops()
        {
            int loopsCut = 0;
            int numAttempts = 0;
            int maxAttempts = 50;
            // The post-increment caps the loop at 50 draws, counting draws that open nothing, so
            // it can end with fewer than numLoopsToCut openings.
            while (loopsCut < numLoopsToCut && numAttempts++ < maxAttempts)
            {
                var randomCell = new Vector2Int(rng.Next(grid.GetLength(0)), rng.Next(grid.GetLength(1)));
                var wallsForCell = grid[randomCell.x, randomCell.y];
                bool cellInGrid = wallsForCell != -1 && wallsForCell != 0;
                // Dead ends are passed over on about half their draws. rng.Next(100) runs only for
                // dead ends, so changing this test shifts every later draw.
                if (cellInGrid && !(RoomWallsUtilities.IsDeadEnd((RoomWalls)wallsForCell) && (rng.Next(100) < 50)))
                {
                    var connectedNeighbors = new List<Vector2Int>();
                    foreach (var dir in RoomWallsUtilities.GridDirections)
                    {
                        var neighborCoordinate = randomCell + dir;
                        if (GridMath.PointIsInBounds(grid, neighborCoordinate))
                        {
                            bool neighborInGridAndHasWalls = grid[neighborCoordinate.x, neighborCoordinate.y] != -1 &&
                                                             grid[neighborCoordinate.x, neighborCoordinate.y] != 0;
                            if (neighborInGridAndHasWalls)
                            {
                                connectedNeighbors.Add(neighborCoordinate);
                            }
                        }
                    }

                    connectedNeighbors.Shuffle(rng);

                    foreach (var neighbor in connectedNeighbors)
                    {
                        var neighborWall = RoomWallsUtilities.GetWallForDirection(neighbor - randomCell);
                        // A set bit marks an opening. The first shuffled neighbor that is still
                        // closed gets opened, and only then does loopsCut rise.
                        if (!grid[randomCell.x, randomCell.y].IsSet((int)neighborWall))
                        {
                            RoomWallsUtilities.OpenWallInCell(grid, randomCell, neighborWall);
                            loopsCut++;
                            break;
                        }
                    }
                }
            }
        }
    }
}
