using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Direction maths for <see cref="RoomWalls"/>: North is +y, East is +x, South is -y, West is -x.
/// </summary>
public static class RoomWallsUtilities
{
    /// <summary>
    /// The four single walls, in the order North, East, South, West.
    /// </summary>
    public static readonly RoomWalls[] AllDirections = new RoomWalls[]
    {
        RoomWalls.North,
        RoomWalls.East,
        RoomWalls.South,
        RoomWalls.West,
    };

    /// <summary>
    /// None (the base layer) first, then the four single walls.
    /// </summary>
    public static readonly RoomWalls[] AllDirectionsAndNone = new RoomWalls[]
    {
        RoomWalls.None,
        RoomWalls.North,
        RoomWalls.East,
        RoomWalls.South,
        RoomWalls.West,
    };

    /// <summary>
    /// The grid offsets of the four neighbours, in the same order as <see cref="AllDirections"/>.
    /// </summary>
    public static readonly Vector2Int[] GridDirections = new Vector2Int[]
    {
        Vector2Int.up,
        Vector2Int.right,
        Vector2Int.down,
        Vector2Int.left,
    };

    /// <summary>
    /// The wall crossed when stepping by the direction; None for anything but a unit step.
    /// </summary>
    public static RoomWalls GetWallForDirection(Vector2Int direction)
    {
        for (int i = 0; i < GridDirections.Length; i++)
        {
            if (GridDirections[i] == direction)
            {
                return AllDirections[i];
            }
        }

        return RoomWalls.None;
    }

    /// <summary>
    /// The unit step through a single wall; zero for None or a combination of walls.
    /// </summary>
    public static Vector2Int GetDirectionForWall(RoomWalls wall)
    {
        for (int i = 0; i < AllDirections.Length; i++)
        {
            if (AllDirections[i] == wall)
            {
                return GridDirections[i];
            }
        }

        return Vector2Int.zero;
    }

    /// <summary>
    /// Mirrors every single wall in the value: North and South swap, East and West swap.
    /// </summary>
    public static RoomWalls GetOpposite(this RoomWalls walls)
    {
        return (RoomWalls)GetOpposite((int)walls);
    }

    /// <summary>
    /// <see cref="GetOpposite(RoomWalls)"/> for walls stored as ints in a maze grid.
    /// </summary>
    public static int GetOpposite(int walls)
    {
        int north = (int)RoomWalls.North;
        int east = (int)RoomWalls.East;
        int south = (int)RoomWalls.South;
        int west = (int)RoomWalls.West;
        int opposite = 0;
        opposite |= (walls & north) != 0 ? south : 0;
        opposite |= (walls & south) != 0 ? north : 0;
        opposite |= (walls & east) != 0 ? west : 0;
        opposite |= (walls & west) != 0 ? east : 0;
        return opposite;
    }

    /// <summary>
    /// True when exactly one wall is open.
    /// </summary>
    public static bool IsDeadEnd(RoomWalls walls)
    {
        int numOpenings = 0;
        foreach (RoomWalls direction in AllDirections)
        {
            if ((walls & direction) != 0)
            {
                numOpenings++;
            }
        }

        return numOpenings == 1;
    }

    /// <summary>
    /// Closes every wall of the cell, and the matching wall of each neighbour in the maze, so the
    /// exits still agree on both sides.
    /// </summary>
    public static void CloseRoomInGrid(int[,] grid, Vector2Int cell)
    {
        foreach (RoomWalls wall in AllDirections)
        {
            var neighbor = cell + GetDirectionForWall(wall);
            if (IsCellInMaze(grid, neighbor))
            {
                grid[neighbor.x, neighbor.y] &= ~(int)wall.GetOpposite();
            }
        }

        grid[cell.x, cell.y] = (int)RoomWalls.None;
    }

    /// <summary>
    /// Opens the wall of the cell, and the facing wall of the neighbour behind it when that
    /// neighbour is in the maze.
    /// </summary>
    public static void OpenWallInCell(int[,] grid, Vector2Int cell, RoomWalls wall)
    {
        grid[cell.x, cell.y] |= (int)wall;

        var neighbor = cell + GetDirectionForWall(wall);
        if (IsCellInMaze(grid, neighbor))
        {
            grid[neighbor.x, neighbor.y] |= (int)wall.GetOpposite();
        }
    }

    private static bool IsCellInMaze(int[,] grid, Vector2Int cell)
    {
        return GridMath.PointIsInBounds(grid, cell) && grid[cell.x, cell.y] != (int)RoomWalls.NotInGrid;
    }

    /// <summary>
    /// Every combination of exits.
    /// </summary>
    public static class Layouts
    {
        /// <summary>
        /// The 16 combinations of North, East, South and West, from None to all four.
        /// </summary>
        public static readonly List<RoomWalls> AllLayouts = CreateAllLayouts();

        private static List<RoomWalls> CreateAllLayouts()
        {
            var layouts = new List<RoomWalls>();
            int allWalls = (int)(RoomWalls.North | RoomWalls.East | RoomWalls.South | RoomWalls.West);
            for (int walls = 0; walls <= allWalls; walls++)
            {
                layouts.Add((RoomWalls)walls);
            }

            return layouts;
        }
    }
}
