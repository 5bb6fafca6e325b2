/*
 * Test harness that animates the Prim's maze generator on a Tilemap and then opens a few extra
 * walls. The Test button builds a 5x5 grid with three corner cells marked NotInGrid. It starts a
 * coroutine that steps the generator, redraws every cell and waits 0.05 seconds of real time per
 * step. Once the maze is Finished, a second coroutine opens up to five more walls. Carving is
 * seeded from the serialized seed, while loop cutting uses UnityEngine.Random.
 */
namespace MelbeTiaGames.Sparklite.WorldGen
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using UnityEngine.Tilemaps;
    using UnityEngine.UI;
    using Random = UnityEngine.Random;

    public class PrimsMazeGeneratorTester : RBMonoBehaviour
    {
        /// <summary>
        /// Maps one exact wall-flag combination to the tile drawn for cells holding that value.
        /// </summary>
        [System.Serializable]
        private class TileForWalls
        {
            [SerializeField, EnumFlags]
            private RoomWalls walls;

            [SerializeField]
            private TileBase tile;

            public RoomWalls Walls { get { return this.walls; } }

            public TileBase Tile { get { return this.tile; } }
        }

        [SerializeField]
        private int seed;

        [SerializeField]
        private List<TileForWalls> tiles;

        [SerializeField]
        private Text textLabel;

        /// <summary>
        /// Direction order used by loop cutting; it only sets the list order before the shuffle.
        /// </summary>
        private readonly List<Vector2Int> gridDirections = new List<Vector2Int>()
        {
            Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left,
        };

        [BitStrap.Button]
        public void Test()
        {
            // Stops an earlier run so its coroutines no longer redraw the Tilemap.
            this.StopAllCoroutines();

            this.GeneratePath(new Vector2Int(5, 5));
        }

        [BitStrap.Button]
        public void EmergencyStop()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Returns while the maze is still being carved. StartCoroutine runs only up to the first
        /// yield, so the returned array holds one generator step and keeps changing on later
        /// frames.
        /// </summary>
        private int[,] GeneratePath(Vector2Int dimensions)
        {
            var grid = new int[dimensions.x, dimensions.y];
            for (int x = 0; x < grid.GetLength(0); ++x)
            {
                for (int y = 0; y < grid.GetLength(1); ++y)
                {
                    grid[x, y] = 0;
                }
            }

            // These three NotInGrid cells near (0, 0) give the generator an irregular outline to
            // work around.
            grid[0, 0] = (int)RoomWalls.NotInGrid;
            grid[1, 0] = (int)RoomWalls.NotInGrid;
            grid[0, 1] = (int)RoomWalls.NotInGrid;

            this.StartCoroutine(this.GeneratePath(grid));

            this.DisplayMaze(grid);
            return grid;
        }

        private IEnumerator GeneratePath(int[,] grid)
        {
            if (this.textLabel)
            {
                this.textLabel.text = "Prims Maze";
            }
            var generator = new PrimsMazeGenerator(grid, seed.GetRandomNumberGenerator());

            while (generator.CurrentState != PrimsMazeGenerator.State.Finished)
            {
                generator.StepPathGeneration();
                this.DisplayMaze(grid);
                yield return new WaitForSecondsRealtime(0.05f);
            }

            // Starts only after the generator reports Finished, so loop cutting works on a
            // complete maze.
            this.StartCoroutine(this.CutLoops(grid));
        }

        private void DisplayMaze(int[,] wallGrid)
        {
            Tilemap tilemap = this.GetComponent<Tilemap>();
            for (int x = 0; x < wallGrid.GetLength(0); ++x)
            {
                for (int y = 0; y < wallGrid.GetLength(1); ++y)
                {
                    var cell = new Vector2Int(x, y);
                    if (wallGrid[x, y] == (int)RoomWalls.NotInGrid)
                    {
                        tilemap.SetTile(cell.ToVector3Int(), null);
                    }
                    else
                    {
                        RoomWalls wallsAtcell = (RoomWalls)wallGrid[x, y];
                        // Matches the whole flag value exactly. If neither this lookup nor the
                        // fallback below finds an entry, the cell is set to a null tile.
                        var tile = this.tiles.FirstOrDefault(t => t.Walls == wallsAtcell);

                        // Special case for the All Walls room.
                        if (tile == null && wallsAtcell == (RoomWalls.North | RoomWalls.South | RoomWalls.East | RoomWalls.West))
                        {
                            // A cell with all four bits set looks for an entry stored as -1 when
                            // no entry lists the four flags explicitly.
                            tile = this.tiles.FirstOrDefault(t => t.Walls == (RoomWalls)(-1));
                        }

                        TileBase assignedTile = null;
                        if (tile != null)
                        {
                            assignedTile = tile.Tile;
                        }

                        tilemap.SetTile(cell.ToVector3Int(), assignedTile);
                    }
                }
            }
        }

        private IEnumerator CutLoops(int[,] grid)
        {
            if (this.textLabel)
            {
                this.textLabel.text = "Cutting Loops";
            }
            int numLoops = 5;
            // Every iteration counts whether or not a wall opened, so five iterations can open
            // fewer than five walls.
            for (int i = 0; i < numLoops; ++i)
            {
                var randomCell = new Vector2Int(Random.Range(0, grid.GetLength(0)), Random.Range(0, grid.GetLength(1)));
                var connectedNeighbors = new List<Vector2Int>();
                foreach (var dir in this.gridDirections)
                {
                    var neighborCoordinate = randomCell + dir;
                    if (GridMath.PointIsInBounds(grid, neighborCoordinate) && grid[neighborCoordinate.x, neighborCoordinate.y] != (int)RoomWalls.NotInGrid)
                    {
                        connectedNeighbors.Add(neighborCoordinate);
                    }
                }

                connectedNeighbors.Shuffle();

                foreach (var neighbor in connectedNeighbors)
                {
                    var neighborWall = (int)RoomWallsUtilities.GetWallForDirection(neighbor - randomCell);
                    if (!grid[randomCell.x, randomCell.y].IsSet(neighborWall))
                    {
                        // Writes the bit on both cells so each side records the passage.
                        RBFlagsHelper.Set(ref grid[randomCell.x, randomCell.y], neighborWall);
                        RBFlagsHelper.Set(ref grid[neighbor.x, neighbor.y], RoomWallsUtilities.GetOpposite(neighborWall));
                        break;
                    }
                }

                this.DisplayMaze(grid);
                yield return new WaitForSecondsRealtime(0.05f);
            }

            if (this.textLabel)
            {
                this.textLabel.text = "Done";
            }
        }
    }
}
