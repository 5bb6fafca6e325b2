/*
 * Carves a perfect maze into an int grid in place using randomized Prim's algorithm, one frontier
 * cell per step. The first step picks a random start cell that is not NotInGrid and visits it.
 * Each later step removes a random frontier cell, joins it to one random visited neighbor by
 * setting matching bits on both cells, then visits it, which queues its unvisited in-grid
 * neighbors. CurrentState is derived from hasBegunGenerating and the frontier, so callers either
 * loop StepPathGeneration themselves or call QuickGeneratePath.
 */
namespace MelbeTiaGames.Sparklite.WorldGen
{
    using System;
    using System.Collections.Generic;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using Random = System.Random;

    public class PrimsMazeGenerator
    {
        public enum State
        {
            NotYetGenerating = 0,
            Generating,
            Finished,
        }

        /// <summary>
        /// Before the first step this reads NotYetGenerating even though the frontier is empty.
        /// Afterwards an empty frontier means Finished, which happens at once if the start cell has
        /// no in-grid neighbors.
        /// </summary>
        public State CurrentState
        {
            get
            {
                State state = State.NotYetGenerating;
                if (this.hasBegunGenerating)
                {
                    if (this.frontier.Count > 0)
                    {
                        state = State.Generating;
                    }
                    else
                    {
                        state = State.Finished;
                    }
                }
                return state;
            }
        }

        /// <summary>
        /// Shared with the caller and written in place; the finished maze is read back from the
        /// same array.
        /// </summary>
        private int[,] grid;
        private Random rng;

        private List<Vector2Int> frontier = new List<Vector2Int>();
        private List<Vector2Int> visited = new List<Vector2Int>();

        // State
        private bool hasBegunGenerating;

        public PrimsMazeGenerator(int[,] grid, Random rng)
        {
            this.grid = grid;
            this.frontier = new List<Vector2Int>();
            this.visited = new List<Vector2Int>();

            this.rng = rng;
        }

        /// <summary>
        /// This loop ends because each cell enters the frontier at most once. VisitCell skips cells
        /// already visited or queued, and a cell removed from the frontier goes into visited.
        /// </summary>
        public void QuickGeneratePath()
        {
            while (this.CurrentState != State.Finished)
            {
                this.StepPathGeneration();
            }
        }

        /// <summary>
        /// Call this multiple times to step through generating the maze.
        /// </summary>
        public void StepPathGeneration()
        {
            if (!this.hasBegunGenerating)
            {
                this.hasBegunGenerating = true;

                var startingCell = this.FindStartingCell(this.grid, this.rng);
                VisitCell(this.grid, startingCell, this.visited, this.frontier);
            }

            // Do the algorithm here
            if (frontier.Count > 0)
            {
                // Choose a random neighbor and remove it from the frontier
                var randomIndex = rng.Next(frontier.Count);
                var currentCell = frontier[randomIndex];
                frontier.RemoveAt(randomIndex);

                // Never empty: a cell joins the frontier only while one of its neighbors is being
                // visited, so at least one visited neighbor exists.
                var visitedNeighbors = GetVisitedNeighbors(this.grid, currentCell, this.visited);

                var connectedNeighbor = visitedNeighbors.GetRandomElement(this.rng);

                // Connect that neighbor with the cell by knocking a hole in the wall of both
                var wallInDirection = (int)RoomWallsUtilities.GetWallForDirection(connectedNeighbor - currentCell);
                // The cell gets the bit pointing toward the neighbor and the neighbor gets the
                // opposite bit, so both sides record the same passage.
                this.grid[currentCell.x, currentCell.y] |= wallInDirection;
                this.grid[connectedNeighbor.x, connectedNeighbor.y] |= RoomWallsUtilities.GetOpposite(wallInDirection);

                // Add the unvisited neighbors to the frontier, and add the current cell to visited
                VisitCell(this.grid, currentCell, this.visited, this.frontier);
            }
        }

        private Vector2Int FindStartingCell(int[,] grid, Random rng)
        {
            Vector2Int point;
            var numAttempts = 0;
            var numAttemptsUntilAbort = 30;
            do
            {
                // Generate random points until we find one that is in the grid
                point = new Vector2Int(this.rng.Next(grid.GetLength(0)), this.rng.Next(grid.GetLength(1)));
                ++numAttempts;
            }
            while (grid[point.x, point.y] == (int)RoomWalls.NotInGrid && numAttempts < numAttemptsUntilAbort);

            // Gives up after 30 random draws. Because cells are sampled rather than scanned, a
            // grid with few in-grid cells can reach this limit even when a valid cell exists.
            if (numAttempts >= numAttemptsUntilAbort)
            {
                throw new OperationCanceledException($"PrimsMazeGenerator Failed to find a valid starting point. Are all points in the passed in grid invalid (NotInGrid)?");
            }

            return point;
        }

        /// <summary>
        /// Contains on both lists is a linear scan, so each visit costs time proportional to the
        /// number of cells seen so far.
        /// </summary>
        private static void VisitCell(int[,] grid, Vector2Int coordinate, List<Vector2Int> visited, List<Vector2Int> frontier)
        {
            visited.Add(coordinate);
            foreach (var dir in RoomWallsUtilities.GridDirections)
            {
                var neighborCoordinate = coordinate + dir;
                var isCellInGrid = GridMath.PointIsInBounds(grid, neighborCoordinate) && grid[neighborCoordinate.x, neighborCoordinate.y] != (int)RoomWalls.NotInGrid;
                var isNeighborVisited = visited.Contains(neighborCoordinate);
                var isNeighborInFrontier = frontier.Contains(neighborCoordinate);
                if (isCellInGrid && !isNeighborVisited && !isNeighborInFrontier)
                {
                    frontier.Add(neighborCoordinate);
                }
            }
        }

        private static List<Vector2Int> GetVisitedNeighbors(int[,] grid, Vector2Int cell, List<Vector2Int> visited)
        {
            var visitedNeighbors = new List<Vector2Int>();
            foreach (var dir in RoomWallsUtilities.GridDirections)
            {
                var neighborCoordinate = cell + dir;
                var isCellInGrid = GridMath.PointIsInBounds(grid, neighborCoordinate) && grid[neighborCoordinate.x, neighborCoordinate.y] != (int)RoomWalls.NotInGrid;
                var isNeighborVisited = visited.Contains(neighborCoordinate);
                if (isCellInGrid && isNeighborVisited)
                {
                    visitedNeighbors.Add(neighborCoordinate);
                }
            }

            return visitedNeighbors;
        }
    }
}
